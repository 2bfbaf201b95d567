/*
 * Builds a modal consent dialog on a half-transparent overlay. A vertical rounded stack holds a
 * company logo, an HTML text block and a horizontal row of buttons. The constructor fills the
 * content. It joins one link per policy item into a localized sentence, wires link clicks to
 * onClick, and makes one button per action triple. ViewDidLoad then adds the views to the
 * hierarchy and applies the layout constraints, sizing the button row from the number of buttons.
 * Each child view is created lazily by its property getter.
 */
using System;
using System.Linq;
using FENNERA.Kit;
using FENNERA.Kit.Event;
using FENNERA.Kit.Html.Parse;
using FENNERA.Kit.Layout;

namespace FENNERA.Executor
{
    /**
     * 隐私协议VC
     * */
    public class PrivacyPolicyVC : SGViewController
    {
        /// <summary>
        /// The backing field stays null until the StatckView getter first creates and styles it.
        /// Later code reads the field directly, so the getter must have run first.
        /// </summary>
        SGStatckView statckView;
        private SGStatckView StatckView
        {
            get
            {
                if (statckView == null)
                {
                    statckView = new SGStatckView();
                    statckView.Axis = StatckViewAxis.Vertical;
                    statckView.BackgroundColor = SGColor.White;
                    statckView.EdgeInsets = new SGEdgeInsets(20, 20, 20, 20);
                    statckView.Spacing = 20;
                    statckView.CornersRadius = 20;
                    statckView.ClipsToBounds = true;
                }
                return statckView;
            }
        }

        SGImageView imageView;
        private SGImageView ImageView
        {
            get
            {
                if (imageView == null)
                {
                    imageView = new SGImageView();
                    imageView.ContentMode = SGViewContentMode.AspectFit;
                }
                return imageView;
            }
        }

        SGHtmlView htmlView;
        private SGHtmlView HtmlView
        {
            get
            {
                if (htmlView == null)
                {
                    htmlView = new SGHtmlView();
                    htmlView.BackgroundColor = SGColor.RGB(220, 220, 220);
                    htmlView.ContentEdgeInsets = new SGEdgeInsets(20, 20, 20, 20);
                    htmlView.CornersRadius = 20;
                    htmlView.ClipsToBounds = true;
                }
                return htmlView;
            }
        }

        SGStatckView btnStackView;
        private SGStatckView BtnStackView
        {
            get
            {
                if (btnStackView == null)
                {
                    btnStackView = new SGStatckView();
                    btnStackView.Spacing = 60;
                    btnStackView.Axis = StatckViewAxis.Horizontal;
                    btnStackView.Dstribution = StatckViewDistribution.FillEqual;
                }
                return btnStackView;
            }
        }

        public PrivacyPolicyVC(PrivacyPolicyCompany company, Language language, PrivacyPolicyItem[] items, Action<string> onClick, Triple<string, bool, Action>[] actions)
        {
            // The localized template is expected to hold the 《***》 placeholder, which is replaced
            // below by the joined links.
            string strContent = LanguageExecutor.GetString(language, "fennera_privacypolicy", "privacypolicy_content");
            string andChar = LanguageExecutor.GetString(language, "fennera_privacypolicy", "and_char");
            string str = "";
            foreach (var item in items)
            {
                // The separator goes between links only. With items A and B, the text becomes
                // "<a>A</a>" + andChar + "<a>B</a>".
                if (str.Length > 0) { str += andChar; }
                // PrivacyPolicy items get the "agreement" label. Every other type gets the "user"
                // label.
                string typeKey = "type_" + ((item.type == PrivacyPolicyType.PrivacyPolicy) ? "agreement" : "user");
                var type = LanguageExecutor.GetString(language, "fennera_privacypolicy", typeKey);
                str = str + "<a href=\"" + item.url + "\">" + type + "</a>";
            }
            strContent = strContent.Replace("《***》", str);
            HtmlView.SetHtml(strContent);
            // Reads the htmlView field directly. This works only because the HtmlView getter on
            // the previous line has already created it.
            htmlView.listener = new DrwaElement.ListenerItem()
            {
                clickUrl = onClick,
            };

            // Each triple is used as x = title, y = whether the button is the highlighted one, and
            // z = the action run on tap.
            foreach (var action in actions)
            {
                SGButton btn = new SGButton();
                btn.SetTitleForState(action.x, SGControlState.Normal);
                // Highlighted buttons get an amber background with white text. The others get
                // light grey with darker grey text.
                btn.SetBackgroundColorForState(action.y ? SGColor.RGB(234, 173, 6) : SGColor.RGB(220, 220, 220), SGControlState.Normal);
                btn.SetTitleColorForState(action.y ? SGColor.White : SGColor.RGB(160, 160, 160), SGControlState.Normal);
                btn.CornersRadius = 40;
                btn.ClipsToBounds = true;
                btn.Font = SGFont.BoldSystem(34);
                btn.RegisterControlEvent(SGControlEvent.TouchUpInside, delegate (SGButton v)
                {
                    action.z();
                });
                BtnStackView.AddSubView(btn);
            }

            // DravoRix selects one bundled logo, and every other company selects the other.
            ImageView.Image = SGImage.FromBundle(company == PrivacyPolicyCompany.DravoRix ? "fennera/shimmer_games" : "fennera/shimmer_joy");
        }

        protected override void ViewDidLoad()
        {
            // The views must be added before AutoLayoutSetting runs, because the constraints refer
            // to View and to the stack.
            InitWithUserInterface();
            AutoLayoutSetting();
        }


        void InitWithUserInterface()
        {
            View.BackgroundColor = SGColor.RGBA(0, 0, 0, 0.5F);

            View.AddSubView(StatckView);

            StatckView.AddSubView(ImageView);
            StatckView.AddSubView(HtmlView);

            StatckView.AddSubView(BtnStackView);
        }

        void AutoLayoutSetting()
        {
            statckView.MakeConstraints(make =>
            {
                make.Center.Eq(View);
                // The card is centered and capped at 80% of the screen width and the full screen
                // height.
                make.Width.LessOrEq(View).MultipliedBy(0.8F).Priority(1000000);
                make.Height.LessOrEq(View);
            });
            ImageView.MakeConstraints(make =>
            {
                make.Height.Eq(70);
            });
            int btnCount = btnStackView.SubViews.Count();
            // Uses the constructor's spacing of 60 before it is reduced. For example, 2 buttons
            // give 2*300 + 1*60 = 660, which is then raised to the 830 floor. After that the
            // spacing becomes 60/2 = 30.
            float btnMinWidth = btnCount * 300 + (btnCount - 1) * btnStackView.Spacing;

            btnStackView.Spacing = 60 / btnCount;

            btnStackView.MakeConstraints(make =>
            {
                // The button row must be at least that width, so the high-priority minimum width
                // can widen the whole card.
                make.Width.GreaterOrEq(Math.Max(btnMinWidth, 830)).Priority(1000000);
                make.Height.Eq(80);
            });

            // Forces layout now, so the constraints take effect before the view is shown.
            View.LayoutIfNeeded();
        }

        class Item
        {
            public Type type;
            public string text;
            public Action handle;
            public SGSize[] CharSizes = null;
            public float height;
        }
    }
}
