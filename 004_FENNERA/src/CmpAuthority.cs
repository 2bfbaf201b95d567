/*
 * Ad and content consent flags: whether the user is in the EEA, plus eight purpose flags covering
 * storage, ad selection, profiling and performance measurement. The bool constructor grants every
 * purpose outside the EEA and leaves them all false inside it. MutableCopy and ToString both read
 * all nine fields in one fixed order.
 */
using UnityEngine; 
using UnityEngine.Scripting; 

namespace FENNERA {
    [System.Serializable]
    public class CmpAuthority {
        [Preserve]
        public bool isEEA;
        [Preserve]
        public bool storeOrAccessInformation; //存储和访问信息
        [Preserve]
        public bool useLimitedAataToSelectAdvertising; //使用有限的数据来选择广告
        [Preserve]
        public bool createProfilesForPersonalisedAdvertising; //创建广告
        [Preserve]
        public bool useProfilesToSelectPersonalisedAdvertising; //使用广告
        [Preserve]
        public bool createProfilesToPersonaliseContent; //创建用户信息
        [Preserve]
        public bool useProfilesToSelectPersonalisedContent; //使用用户信息
        [Preserve]
        public bool measureAdvertisingPerformance; //创建广告效果数据
        [Preserve]
        public bool measureContentPerformance; //创建内容效果数据

        /// <summary>
        /// Leaves every flag false, which matches the result of new CmpAuthority(true).
        /// </summary>
        public CmpAuthority () { }
        public CmpAuthority (bool isEEAArea) {
            this.isEEA = isEEAArea;
            // Outside the EEA all eight purposes default to granted; inside it they keep the false
            // default.
            if (!isEEA) {
                storeOrAccessInformation = true; //存储和访问信息
                useLimitedAataToSelectAdvertising = true; //使用有限的数据来选择广告
                createProfilesForPersonalisedAdvertising = true; //创建广告
                useProfilesToSelectPersonalisedAdvertising = true; //使用广告
                createProfilesToPersonaliseContent = true; //创建用户信息
                useProfilesToSelectPersonalisedContent = true; //使用用户信息
                measureAdvertisingPerformance = true; //创建广告效果数据
                measureContentPerformance = true; //创建内容效果数据
            }
        }

        public CmpAuthority MutableCopy () {
            // Starting from the non-EEA constructor does no harm, because the initializer then
            // overwrites all nine fields, isEEA included, with this instance's values.
            return new CmpAuthority (false) {
                isEEA = this.isEEA,
                storeOrAccessInformation = this.storeOrAccessInformation,
                    useLimitedAataToSelectAdvertising = this.useLimitedAataToSelectAdvertising,
                    createProfilesForPersonalisedAdvertising = this.createProfilesForPersonalisedAdvertising,
                    useProfilesToSelectPersonalisedAdvertising = this.useProfilesToSelectPersonalisedAdvertising,
                    createProfilesToPersonaliseContent = this.createProfilesToPersonaliseContent,
                    useProfilesToSelectPersonalisedContent = this.useProfilesToSelectPersonalisedContent,
                    measureAdvertisingPerformance = this.measureAdvertisingPerformance,
                    measureContentPerformance = this.measureContentPerformance,
            };
        }

        public override string ToString () {
            // Example: a non-EEA default prints "False - True,True,True,True,True,True,True,True".
            return string.Format ("{0} - {1},{2},{3},{4},{5},{6},{7},{8}",
                this.isEEA,
                this.storeOrAccessInformation,
                this.useLimitedAataToSelectAdvertising,
                this.createProfilesForPersonalisedAdvertising,
                this.useProfilesToSelectPersonalisedAdvertising,
                this.createProfilesToPersonaliseContent,
                this.useProfilesToSelectPersonalisedContent,
                this.measureAdvertisingPerformance,
                this.measureContentPerformance);
        }
    }
}
