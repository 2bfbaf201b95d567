/*
 * Event text, one list per area. Each entry holds the event description and three options, a, b
 * and c. Option c has two result texts, which pair with c1Rewards and c2Rewards in S4EventDomain.
 */
using System;
using System.Collections.Generic;

namespace Season4
{
    [Serializable]
    public class S4EventLangSetting
    {
        public List<S4EventLangInfoDomain> area0 = new List<S4EventLangInfoDomain>();
        public List<S4EventLangInfoDomain> area1 = new List<S4EventLangInfoDomain>();
        public List<S4EventLangInfoDomain> area2 = new List<S4EventLangInfoDomain>();
    }
    [Serializable]
    public class S4EventLangInfoDomain
    {
        public string des;
        public string a;
        public string aResult;
        public string b;
        public string bResult;
        public string c;
        public string cResult1;
        public string cResult2;
    }
}
