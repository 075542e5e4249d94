// Stand-in for the LMP licence asset's JSON records (namespace LMP_Settings), read with JsonUtility by the
// admin screen: {"records":[{"id":1,"product":"..."}]}, and the same with username or license.
using System;
using System.Collections.Generic;

namespace LMP_Settings
{
    [Serializable]
    public class ProductJson
    {
        public List<ProductRecord> records = new List<ProductRecord>();
    }

    [Serializable]
    public class ProductRecord
    {
        public int id;
        public string product;
    }

    [Serializable]
    public class userJson
    {
        public List<UserRecord> records = new List<UserRecord>();
    }

    [Serializable]
    public class UserRecord
    {
        public int id;
        public string username;
    }

    [Serializable]
    public class LicenseJson
    {
        public List<LicenseRecord> records = new List<LicenseRecord>();
    }

    [Serializable]
    public class LicenseRecord
    {
        public int id;
        public string license;
    }
}
