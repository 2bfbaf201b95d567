using System;

namespace FENNERA
{
    /// <summary>
    /// Company whose privacy documents are shown.
    /// </summary>
    public enum PrivacyPolicyCompany
    {
        /// <summary>
        /// The declaration order fixes each value; DravoRix is 0 and is the default.
        /// </summary>
        DravoRix,
        DalreTo,
    }

    /// <summary>
    /// Kind of privacy document.
    /// </summary>
    [Serializable]
    public enum PrivacyPolicyType
    {
        PrivacyPolicy,
        UserAgreement,
    }
}
