/*
 * Sends JSON POST requests on background threads and retries them when they fail. requestHttpPost
 * starts a thread that joins the prefix and path into a URL, wraps the payload in a JSON array,
 * and reads the reply as an ApiResult. An exception or a reply whose Success is false starts
 * another thread. That thread waits five seconds and calls requestHttpPost again with the count
 * raised by one, so each chain makes at most four attempts. The single shared instance keeps no
 * per-request state, and everything travels through method arguments.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using UnityEngine;

namespace CoreLogCollector.DataModel.Util
{
    class HttpUtilManager
    {
        /// <summary>
        /// Created eagerly and returned by getInstance; the private constructor stops any other
        /// instance from being made.
        /// </summary>
        private static HttpUtilManager instance = new HttpUtilManager();

        private HttpUtilManager()
        {
        }

        public static HttpUtilManager getInstance()
        {
            return instance;
        }

        /// <summary>
        /// Returns at once, and the caller sees no result or error because the work and any retries
        /// run on new threads. retry_count defaults to 0 for a first attempt.
        /// </summary>
        public void requestHttpPost(String authkey, String url_prex, String url, String data, int retry_count = 0)
        {
            Thread myThread = new Thread(() => requestHttpPostThreadHandler(authkey, url_prex, url, data, retry_count));
            myThread.Start();
        }

        private void requestHttpPostThreadHandler(String authkey, String url_prex, String url, String data, int retry_count)
        {
            string ResBody = "";
            HttpWebRequest httpWebRequest = null;
            HttpWebResponse httpWebResponse = null;
            StreamReader streamReader = null;
            string http_url = url_prex + url;
            // Wraps the payload as a one-element array, so {"a":1} becomes [{"a":1}]. The length
            // comes from the UTF-8 bytes, so ContentLength stays right for multibyte text.
            string post_data = "[" + data + "]";
            byte[] bytes = Encoding.UTF8.GetBytes(post_data);
            try
            {
                httpWebRequest = (HttpWebRequest)WebRequest.Create(http_url);
                // Ten seconds; running past it throws and takes the retry path below.
                httpWebRequest.Timeout = 10000;
                httpWebRequest.Headers["token"] = authkey;
                httpWebRequest.ContentType = "application/json";
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentLength = bytes.Length;

                if (StorageCoreApi.IsDebug)
                {
                    Debug.Log("API Request Url: " + http_url + "\n" + "API Request: " + post_data);
                }

                using (Stream requestStream = httpWebRequest.GetRequestStream())
                {
                    requestStream.Write(bytes, 0, bytes.Length);
                }

                httpWebResponse = (HttpWebResponse)httpWebRequest.GetResponse();

                Stream responseStream = httpWebResponse.GetResponseStream();
                streamReader = new StreamReader(responseStream, Encoding.UTF8);

                ResBody = streamReader.ReadToEnd();

                if (StorageCoreApi.IsDebug)
                {
                    Debug.Log("API Response Status Code: " + httpWebResponse.StatusCode.ToString() + "\n" + "API Response Headers: " + httpWebResponse.Headers + "API Response: " + ResBody);
                }

                streamReader.Close();
                responseStream.Close();
                httpWebResponse.Close();

                // Nulling these after closing keeps the finally block from closing them a second
                // time.
                httpWebRequest = null;
                httpWebResponse = null;
                responseStream = null;
                streamReader = null;

                // An empty body ends the attempt: nothing is parsed and no retry follows.
                if (!ResBody.Equals(""))
                {
                    try
                    {
                        ApiResult api_result = JsonConvert.DeserializeObject<ApiResult>(ResBody);
                        if (StorageCoreApi.IsDebug)
                        {
                            Debug.Log("API Success? (" + url + "): " + api_result.Success);
                        }
                        // An unsuccessful reply is retried like a transport failure and passes the
                        // same unchanged retry_count.
                        if (!api_result.Success)
                        {
                            Thread myThread = new Thread(() => retryHttpRequestThreadHandler(authkey, url_prex, url, data, retry_count));
                            myThread.Start();
                        }
                    }
                    catch (Exception e2)
                    {
                        // A body that cannot be parsed as ApiResult JSON is only logged and is not
                        // retried.
                        Debug.Log("API Result Json Parse Failed: " + e2);
                    }
                }
            }
            catch (Exception e)
            {
                Debug.Log("Http Request Failed (" + http_url + "): " + e);
                // A non-2xx status makes GetResponse throw with the response, which is closed here.
                (e as WebException)?.Response?.Close();
                Thread myThread = new Thread(() => retryHttpRequestThreadHandler(authkey, url_prex, url, data, retry_count));
                myThread.Start();
            }
            finally
            {
                if (httpWebResponse != null)
                    httpWebResponse.Close();
                if (streamReader != null)
                    streamReader.Close();
            }
        }

        private void retryHttpRequestThreadHandler(String authkey, String url_prex, String url, String data, int retry_count)
        {
            // Counts 0 to 2 get another try, so retries carry counts 1, 2 and 3. A failure at
            // count 3 ends the chain without further logging.
            if (retry_count < 3)
            {
                // Blocks only this dedicated retry thread and not the original caller.
                Thread.Sleep(5000);

                retry_count++;

                if (StorageCoreApi.IsDebug)
                {
                    Debug.Log("API Retry Request http (" + url + "): " + retry_count);
                }

                requestHttpPost(authkey, url_prex, url, data, retry_count);
            }
        }
    }
}
