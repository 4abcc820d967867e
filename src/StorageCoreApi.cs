namespace CoreLogCollector
{
    public static class StorageCoreApi
    {
        /// <summary>
        /// When set, HttpUtilManager logs each request, reply and retry through Debug.Log.
        /// </summary>
        public static bool IsDebug;
    }
}
