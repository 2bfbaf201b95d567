/*
 * Not-found point panel, displayed exactly as the base panel.
 */
namespace Season4 {
public class NotFoundPointPanel : APointInfoPanel {
    public override void Show() {
        base.Show();
    }
}
}
