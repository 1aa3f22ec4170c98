/*
 * Serves the polling data a client reads to decide which popups to show, and takes the client's
 * answer to the install popup. GetPolingBucketData builds a dictionary keyed by bucket name from
 * two shared static sources: the AppConstants popup settings and DownloadStatusStore.
 * UpdatePopupResponse clears AppConstants.enablePopup, so after any non-null answer later polls
 * return the disabled Install entry until that flag is set true again.
 */
using CRSL.Helper;
using CRSL.Helper.Artifacts;
using Microsoft.AspNetCore.Mvc;
using System.Security.Cryptography;

namespace SellaLix.Helper.Services
{
    public class PopupService : Controller
    {
        public enum PolingBucketEnum
        {
            Install,
            Uninstall,
            Repair,
            Running,
            Download
        }
        // In-memory store for download status
        public static class DownloadStatusStore
        {
            /// <summary>
            /// Shared by all requests for the life of the process. The Download entry asks for a
            /// popup only while this value equals exactly "downloading".
            /// </summary>
            public static string Status { get; set; } = "idle";

            public static string Message { get; set; } = "";
        }
        /// <summary>
        /// Constructor
        /// </summary> 
        public PopupService()
        {
           
        }
        public class ActionItems
        {
            public string DisplayText { get; set; }
            public bool YesNo { get; set; } = true;
        }
        // Returns a dictionary of action items to display in the popup of the client
        [HttpGet("GetPolingBucketData")]
        public ActionResult<Dictionary<string, ActionItems>> GetPolingBucketData()
        {
            // Dictionary holding the popup items keyed by bucket
            Dictionary<string,ActionItems> pollingBuckets = new Dictionary<string, ActionItems>();

            ActionItems enablePollingBucket = new ActionItems()
            {               
                DisplayText = AppConstants.popupMessage,
                YesNo = true
            };

            ActionItems disablePollingBucket = new ActionItems()
            {
                DisplayText ="",
                YesNo = false
            };

         

            // The result always holds exactly two keys, "Install" and "Download", taken from the
            // enum member names; Uninstall, Repair and Running are not added here. Only the text
            // and YesNo of the Install entry change with this flag.
            if (AppConstants.enablePopup)
            {
                pollingBuckets.Add(PolingBucketEnum.Install.ToString(), enablePollingBucket);
            }
            else
            {
                pollingBuckets.Add(PolingBucketEnum.Install.ToString(), disablePollingBucket);
            }

            ActionItems downloadPopup = new ActionItems()
            {
                DisplayText = DownloadStatusStore.Message,
                YesNo = DownloadStatusStore.Status == "downloading"
            };
            pollingBuckets.Add(PolingBucketEnum.Download.ToString(),downloadPopup);
     
      

            // Return the dictionary
            return pollingBuckets;
        }

        public class ResponseActions
        {           
            public bool Ok { get; set; } = false;            
            public bool Cancel { get; set; } = false;
        }
        [HttpPut("UpdatePopupResponse")]
        public void UpdatePopupResponse([FromBody] ResponseActions response)
        {

            // A null body changes nothing, while any non-null answer, Ok or Cancel, turns the
            // install popup off. When both flags are false, the Ok branch is the one that logs.
            if (response != null) 
            {
                if(response.Cancel)
                {
                    Console.Out.WriteLineWithTimestamp($"Cancel Successful: {response.Cancel}...", SerilogLogTypes.Information);
                }
                else
                {
                    Console.Out.WriteLineWithTimestamp($"Ok Successful: {response.Ok}...", SerilogLogTypes.Information);
                }

                CRSL.Helper.Artifacts.AppConstants.enablePopup = false;
            }
        }
    }
}
