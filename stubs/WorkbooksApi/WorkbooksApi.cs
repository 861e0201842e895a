// Stand-in for the Workbooks API client and the Workbooks service behind it, neither of which can
// be reached here: it serves the records of the local JSON file that the environment variable
// WORKBOOKS_DATA names, an object keyed by endpoint, each an array of records.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace WorkbooksApiApplication
{
    public class WorkbooksApi
    {
        private Dictionary<string, Dictionary<string, Object>[]> mRecords;

        public string Service { get; private set; }

        /// <summary>
        /// Throws, as a failed connection would, when WORKBOOKS_DATA is unset or names no file.
        /// </summary>
        public WorkbooksApi(Dictionary<string, Object> aProps)
        {
            Service = (string)aProps["service"];
            string path = Environment.GetEnvironmentVariable("WORKBOOKS_DATA");
            if (string.IsNullOrEmpty(path) || !File.Exists(path))
            {
                throw new IOException("Cannot reach " + Service + ": WORKBOOKS_DATA names no data file.");
            }
            mRecords = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, Object>[]>>(File.ReadAllText(path));
        }

        public WorkbooksApiResponse get(string aEndpoint, Dictionary<string, Object> aParams, Dictionary<string, Object> aOptions)
        {
            if (mRecords == null)
            {
                throw new InvalidOperationException("The Workbooks session has ended.");
            }
            return new WorkbooksApiResponse(mRecords[aEndpoint]);
        }

        public void logout()
        {
            mRecords = null;
        }
    }

    public class WorkbooksApiResponse
    {
        private readonly Dictionary<string, Object>[] mData;

        public WorkbooksApiResponse(Dictionary<string, Object>[] aData)
        {
            mData = aData;
        }

        public Dictionary<string, Object>[] getData()
        {
            return mData;
        }
    }
}
