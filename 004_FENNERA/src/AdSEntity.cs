/*
 * Ad event payloads. AdData names an ad type and a placement. AdBaseValue carries the channel,
 * reserved argument, stat name and type shared by the request, load, show, complete and revenue
 * records that subclass it. Each subclass adds only the fields its stage reports, such as the
 * local cache flag on requests or the currency and price on revenue.
 */
using System.Collections.Generic;
using UnityEngine; 
using UnityEngine.Scripting; 

namespace FENNERA {
    
    public class AdData {
        [Preserve]
        public AdType adType;
        [Preserve]
        public string adLocation;

        /// <summary>
        /// Formats as "adType:&lt;type&gt; ,adLocation:&lt;location&gt;". A null location adds
        /// nothing after the final colon, because string concatenation treats null as empty.
        /// </summary>
        public override string ToString () {
            return "adType:" + adType.ToString () + " ,adLocation:" + adLocation;
        }
    }

    public class AdBaseValue {
        [Preserve]
        public string channel; //渠道標示

        [Preserve]
        public string arg; //预留
        [Preserve]
        public string adName; //统计上用来请求的广告名
        [Preserve]
        public AdType adType; //广告类型

    }

    public class AdRequestValue : AdBaseValue {
        [Preserve]
        public string adLocation; //广告位置
        [Preserve]
        public bool isLoaded; //本地是否有广告存储

    }

    public class AdLoadValue : AdBaseValue {
        [Preserve]
        public long loadTime;

    }

    public class AdShowValue : AdBaseValue {
        [Preserve]
        public string adSource; //广告来源
        [Preserve]
        public string adLocation; //广告位置

    }

    public class AdCompleteValue : AdBaseValue { //激励视频播放结束
        [Preserve]
        public string adSource; //广告来源
        [Preserve]
        public string adLocation; //广告位置
        
    }

    public class AdRevenueValue : AdBaseValue {
        [Preserve]
        public string adSource; //广告来源
        [Preserve]
        public string currency; //支付类型
        [Preserve]
        public double price; //支付多少钱
        [Preserve]
        public string adLocation; //广告位置

        public Dictionary<string, object> content; //渠道内部透传的原生数据
    }

}
