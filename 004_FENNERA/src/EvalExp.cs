/*
 * Evaluates a boolean condition written as an infix expression of numbers, names, and arithmetic,
 * comparison and logical operators. The constructor strips whitespace and converts the text once
 * into a token array in prefix order, kept in exps. It reads the text from its last character to
 * its first. CalcExpResults then walks that array from its end with a value stack, resolving names
 * through an optional callback. It reports whether the first value left on the stack is greater
 * than zero. Both passes take operator precedence and arity from the shared SYMBOL table, and both
 * treat their lists as stacks through PopList.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FENNERA
{
    public sealed class EvalExp
    {
        static string TAG = "EvalExp";

        /// <summary>
        /// One operator entry: order is its precedence, with higher values binding tighter;
        /// argCount is how many values it pops from the evaluation stack; handler computes the
        /// result from them.
        /// </summary>
        private class ExpSymBolItem
        {
            public int order;
            public int argCount;
            public SymBolCallback handler;

            public ExpSymBolItem(int order, int argCount, SymBolCallback handler)
            {
                this.order = order;
                this.argCount = argCount;
                this.handler = handler;
            }

            /// <summary>
            /// param[0] is the left operand and param[1] the right, because CalcExpResults copies
            /// them off the top of the value stack in that order.
            /// </summary>
            public delegate double SymBolCallback(double[] param);
        }

        /// <summary>
        /// Precedence from tight to loose is * and / at 3, + and - at 2, the ordering comparisons
        /// at 1, == and != at 0, and &amp;&amp; and || at -1. Comparisons and logic yield 1 or 0,
        /// and logic treats any value above zero as true.
        /// </summary>
        private static readonly Dictionary<string, ExpSymBolItem> SYMBOL = new Dictionary<string, ExpSymBolItem>
        {
            {"*", new ExpSymBolItem(3, 2,(double[] param)=>{return param[0]*param[1]; })},
            {"/", new ExpSymBolItem(3,2,(double[] param)=>{return param[0]/param[1]; }) },
            {"+", new ExpSymBolItem(2,2,(double[] param)=>{return param[0]+param[1]; }) },
            {"-", new ExpSymBolItem(2,2,(double[] param)=>{return param[0]-param[1]; }) },
            {">=", new ExpSymBolItem(1,2,(double[] param)=>{return param[0]>=param[1]?1:0; }) },
            {">", new ExpSymBolItem(1,2,(double[] param)=>{return param[0]>param[1]?1:0; }) },
            {"<=", new ExpSymBolItem(1,2,(double[] param)=>{return param[0]<=param[1]?1:0; }) },
            {"<", new ExpSymBolItem(1,2,(double[] param)=>{return param[0]<param[1]?1:0; }) },
            {"==", new ExpSymBolItem(0,2,(double[] param)=>{return param[0]==param[1]?1:0; }) },
            {"!=", new ExpSymBolItem(0,2,(double[] param)=>{return param[0]!=param[1]?1:0; }) },
            {"&&", new ExpSymBolItem(-1,2,(double[] param)=>{return param[0]>0&&param[1]>0?1:0; }) },
            {"||", new ExpSymBolItem(-1,2,(double[] param)=>{return param[0]>0||param[1]>0?1:0; }) },
            
        };

        /// <summary>
        /// Describes a bracketed region met while scanning right to left: cuts are the characters
        /// that open a deeper level, end is the character that closes one, and handler turns the
        /// collected inner text into tokens.
        /// </summary>
        private class ExpSignItem
        {
            public string[] cuts;
            public string end;
            public SignCallback handler;

            public ExpSignItem(string[] cuts, string end, SignCallback handler)
            {
                this.cuts = cuts;
                this.end = end;
                this.handler = handler;
            }

            public delegate string[] SignCallback(string equation);
        }

        /// <summary>
        /// 外部的额外的暂时没用的特殊表达式配置
        /// </summary>
        private static readonly Dictionary<string, ExpSignItem> SignConfig = new Dictionary<string, ExpSignItem>
        {
            {")",
                new ExpSignItem
                (
                new string[]{")" },
                "(",
                (string equation) =>{
                    return null;
                }
                )
            }

        };

        private string equation;

        /// <summary>
        /// Tokens in prefix order, built once by the constructor; for 1+2*3 it holds +, 1, *, 2, 3.
        /// </summary>
        private string[] exps;

        /// <summary>
        /// 用于获取符合字典的符号，按照从长到短筛选
        /// </summary>
        private static int[] SYMBOLKeys = { 2, 1 };


        /// <summary>
        /// Supplies the value for a token that is neither a number nor an operator, such as a
        /// variable name.
        /// </summary>
        public delegate double EcpCallback(string key);

        /// <summary>
        /// Conversion runs here, outside any try block, so a null equation throws a
        /// NullReferenceException from the first Replace in TrimCalcExp.
        /// </summary>
        public EvalExp(string equation)
        {
            this.equation = equation;
            exps = TrimCalcExp(equation);
        }

        /// <summary>
        /// 求值
        /// </summary>
        public bool CalcExpResults(EcpCallback callback = null)
        {
            try
            {
                // An empty expression counts as satisfied.
                if (exps == null || exps.Length == 0)
                {
                    return true;
                }

                SGLog.Info(TAG, "CalcExpResults expArray:" + string.Join(",", exps));

                // This is a working copy, so exps stays intact and the same instance can be
                // evaluated again with other callbacks.
                List<string> exp = new List<string>(exps);
                List<double> list = new List<double>(new double[0]);

                while (exp.Count > 0)
                {
                    // Tokens are taken from the end of the prefix array, so every operand is
                    // already on the value stack when its operator arrives.
                    string item = PopList(exp);
                    try
                    {

                        // Numbers are parsed with the invariant culture, so the decimal separator
                        // is a dot; a failed parse falls through to the operator and name checks.
                        double tempDouble = Double.Parse(item, System.Globalization.CultureInfo.InvariantCulture);
                        list.Add(tempDouble);
                        continue;
                    }
                    catch
                    {

                    }


                    if (SYMBOL.ContainsKey(item))
                    {
                        ExpSymBolItem expSymBolItem = SYMBOL[item];
                        List<double> args = new List<double>(new double[0]);

                        if (expSymBolItem.argCount > 0)
                        {
                            // The top of the stack becomes args[0]: for the tokens -, 8, 3 the
                            // stack is [3, 8], giving args [8, 3] and 8-3=5.
                            for (int i = 1; i <= expSymBolItem.argCount; i++)
                            {
                                double temp = list[list.Count - i];
                                args.Add(temp);
                            }
                            // Both operands are dropped together after copying, and the pushed
                            // result takes their place.
                            list.RemoveRange(list.Count - expSymBolItem.argCount, expSymBolItem.argCount);
                        }
                        double result = expSymBolItem.handler(args.ToArray());
                        list.Add(result);
                    }
                    else if (callback != null)
                    {
                        // Names are resolved at evaluation time, so each call may supply different
                        // values.
                        double temp = callback(item);
                        SGLog.Info(TAG,string.Format("key:{0} value:{1}",item,temp));
                        list.Add(temp);
                    }
                    else
                    {
                        // Without a callback, every unknown token evaluates to 0.
                        list.Add(0);
                    }

                }

                SGLog.Info(TAG, "CalcExpResults："+ string.Join(",", list.ToArray()));
                // Anything greater than zero counts as true, so a plain arithmetic result also
                // works as a condition.
                return list[0] > 0;
            }
            catch (Exception ex)
            {
                SGLog.Info(TAG, "CalcExpResults exp规则错误：" + ex.Message);
            }

            // Reached only after an exception was caught, for example when an operator finds too
            // few values on the stack.
            return false;
        }

        /// <summary>
        /// 将表达式转变为逆波兰表达式
        /// </summary>
        private string[] TrimCalcExp(string exp)
        {
            // All whitespace is removed first, so separated names such as a b merge into one token
            // ab.
            exp = exp.Replace("\n", "")
                .Replace(" ", "")
                .Replace("\t", "")
                .Replace("\r", "");

            /**
             * 循环出的单个字符
             */
            List<char> charList = new List<char>(exp.ToCharArray());

            // Stack of open bracket levels; its top selects the SignConfig entry.
            List<string> signStack = new List<string>();

            /**
             * 后缀表达式栈
             */
            List<string> stack2 = new List<string>();

            /**
             * 运算符栈
             */
            List<string> stack3 = new List<string>();

            // Holds the characters of the operand being read; because the scan runs backwards,
            // each new character is prepended.
            string tempDouble = "";

            // Text collected inside the current bracketed region, also built backwards.
            string tempSign = "";

            // Characters are taken from the end, so the expression is scanned right to left.
            while (charList.Count > 0)
            {
                string item = PopList(charList).ToString();

                string signHead = signStack.Count > 0 ? signStack[signStack.Count - 1] : null;

                if (signHead != null)
                {
                    string[] cuts = SignConfig[signHead].cuts;
                    string signEnd = SignConfig[signHead].end;
                    ExpSignItem.SignCallback signHandler = SignConfig[signHead].handler;

                    // Only closing the outermost level hands the collected text to the handler; an
                    // inner closing character stays part of the text.
                    if (item == signEnd)
                    {
                        signStack.RemoveAt(signStack.Count - 1);
                        if (signStack.Count == 0)
                        {
                            /**
                             * 特殊解析表达式
                             */
                            stack2.AddRange(signHandler(tempSign).Reverse());
                            tempSign = "";
                            continue;
                        }
                    }
                    else if (cuts.Contains(item))
                    {
                        signStack.Add(item);
                    }

                    tempSign = item + tempSign;
                    continue;
                }


                // A closing bracket ends the pending operand and opens a region.
                if (SignConfig.ContainsKey(item))
                {
                    if (string.IsNullOrEmpty(tempDouble) == false)
                    {
                        stack2.Add(tempDouble);
                        tempDouble = "";
                    }

                    signStack.Add(item);
                    continue;
                }



                ExpSymBolItem expSymBolItem = null;

                // Two-character operators are tried before one-character ones, so >= is not split
                // into > and =.
                for (int i = 0; i < SYMBOLKeys.Length; i++)
                {
                    int index = SYMBOLKeys[i] - 1;
                    if (charList.Count >= index)
                    {
                        // With index 1 the key is the preceding character plus the current one.
                        // Scanning a>=b, the current = and the preceding > give >=, and > is then
                        // removed from charList. With index 0 the key is the current character
                        // alone.
                        string targetKey = string.Join("", new string(charList.Skip(charList.Count - index).ToArray()) + item);
                        if (SYMBOL.ContainsKey(targetKey))
                        {  //满足操作符
                            item = targetKey;
                            expSymBolItem = SYMBOL[targetKey];
                            charList.RemoveRange(charList.Count - index, index);
                            break;
                        }
                    }
                }

                if (expSymBolItem != null)
                {
                    if (string.IsNullOrEmpty(tempDouble) == false)
                    {
                        stack2.Add(tempDouble);
                        tempDouble = "";
                    }

                    // Operators on stack3 that bind strictly tighter than the new one move to the
                    // output, while equal precedence stays. After the final reversals this makes
                    // 8-3-2 evaluate as (8-3)-2=3.
                    if (stack3.Count > 0)
                    {
                        for (int i = stack3.Count - 1; i >= 0; i--)
                        {
                            string old = PopList(stack3);
                            ExpSymBolItem oldExpSymBolItem = SYMBOL[old];
                            if (oldExpSymBolItem != null && oldExpSymBolItem.order > expSymBolItem.order)
                            {
                                stack2.Add(old);
                            }
                            else
                            {
                                stack3.Add(old);
                                break;
                            }
                        }
                    }
                    stack3.Add(item);

                }
                else
                {

                    tempDouble = item + tempDouble;
                }
            }

            // The leftmost operand is still pending when the scan ends.
            if (tempDouble.Length > 0)
            {
                stack2.Add(tempDouble);
            }

            stack2.RemoveAll(item => item.Length == 0);
            // Leftover operators follow the operands in reverse push order, and reversing the
            // whole list gives prefix order: for 1+2*3 the list 3,2,*,1,+ becomes +,1,*,2,3.
            stack3.Reverse();
            stack2.AddRange(stack3);
            stack2.Reverse();

            return stack2.ToArray();
        }

        /// <summary>
        /// Removes and returns the last element, or the type's default when the list is empty.
        /// </summary>
        private static T PopList<T>(List<T> list)
        {
            T item = default(T);
            if (list.Count > 0)
            {
                item = list[list.Count - 1];
                list.RemoveAt(list.Count - 1);
            }

            return item;
        }
    }
}
