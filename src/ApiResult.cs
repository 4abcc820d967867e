/*
 * Plain holder for an API reply's success flag, message and error count.
 */
using UnityEngine.Scripting;

namespace CoreLogCollector.DataModel.Util
{
    [Preserve]
    public class ApiResult
    {
        public bool Success;
        public string Message;
        public int Errors;
    }
}
