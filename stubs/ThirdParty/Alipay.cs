// Stand-in for the Alipay SDK's PayTask: every payment comes back unpaid (6001, user cancelled).
using System.Collections.Generic;
using Android.App;
using Android.Host;

namespace Com.Alipay.Sdk.App
{
    public class PayTask
    {
        public PayTask(Activity activity) { }

        public IDictionary<string, string> PayV2(string orderInfo, bool showLoading)
        {
            Device.Print("[alipay] PayV2 " + orderInfo);
            return new Dictionary<string, string> { { "resultStatus", "6001" }, { "result", "" }, { "memo", "用户中途取消" } };
        }
    }
}
