/*
 * Drives a Unity form that gives a license to a user. It fills the user and product dropdowns from
 * JSON stored on Default_Settings.Instance, asks licenses.php for a random license for the chosen
 * product, and posts the finished license back to the same endpoint. Start resets the selection
 * state and fills in the subscription date fields. FixedUpdate then polls shared load flags and
 * rebuilds a dropdown when its flag reads 1. Dropdown listeners turn the selected index into
 * productID or usertID. Saving shows a status message, clears the form and returns to the main
 * menu.
 */
using LMP_MainMenu;
using LMP_Settings;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Networking;
using System;
using static LMP_variables;

namespace LMP_AddLicenseToUser
{
    public class AddLicenseToUser : MonoBehaviour
    {
        /// <summary>
        /// Maps each username shown in the user dropdown to its id string, with "Select User"
        /// mapped to "0" as entry 0; a repeated username makes Dictionary.Add throw.
        /// </summary>
        Dictionary<string, string> dictionary = new Dictionary<string, string>();
        Dictionary<string, string> productdictionary = new Dictionary<string, string>();
        /// <summary>
        /// Id of the license returned by the random-license request; it stays 0 until that request
        /// succeeds, and the save button stays hidden until then.
        /// </summary>
        [HideInInspector] public int lID;
        [HideInInspector] public int usertID;
        /// <summary>
        /// A value above zero makes FixedUpdate preselect the user with this id once the user list
        /// has been built.
        /// </summary>
        [HideInInspector] public int LoadedusertID;
        /// <summary>
        /// Set to 1 by GetIndexByName when the preselected user is found, which stops further
        /// preselect attempts.
        /// </summary>
        [HideInInspector] public int HaveUserSelected;
        [HideInInspector] public int productID;
        [HideInInspector] public int LoadedproductID;
        [HideInInspector] public int HaveProductSelected;
        [HideInInspector] public string[] myprodids;
        [HideInInspector] public string[] ArrayLicense;
        [HideInInspector] public string[] myuserids;

        public Text Username;
        public InputField LicensCode;
        public InputField LicensSubStartDate;
        public InputField LicensSubEndDate;
        public InputField LicensSubCheckedDate;

        public GameObject LicensSubStartDateText;
        public GameObject LicensSubEndDateText;
        public GameObject LicensSubCheckedDateText;
        public Toggle LicenseActive;
        public Toggle LicenseSubscription;
        /// <summary>
        /// Active and isSubscription copy the toggles as 0 or 1 because the form posts them as
        /// integers.
        /// </summary>
        [HideInInspector] public int Active = 0;
        [HideInInspector] public int isSubscription = 0;
        /// <summary>
        /// Copy of subType.value: 0 is a week, 1 a month, 2 a year in addSubLienghtToSubEnd.
        /// </summary>
        [HideInInspector] public int subTypeInt = 0;
        public Dropdown userDropdown;
        public Dropdown productDropdown;
        public Dropdown subType;

        public GameObject randomeLicenseBTN;
        public GameObject saveLicenseBTN;

        [HideInInspector]
        private string realValue;
        [HideInInspector]
        private string productRealValue;

        public Text ServerMessage;
        /// <summary>
        /// Local copy of the shared user-load flag: 2 means the list is built and waiting to
        /// preselect, 3 means the preselect is done.
        /// </summary>
        [HideInInspector] public int Loaded;
        [HideInInspector] public int LoadedProducts;
        private void Start()
        {
            LoadedusertID = 0;
            HaveUserSelected = 0;
            userDropdown.value = 0;
            LoadedproductID = 0;
            HaveProductSelected = 0;
            productDropdown.value = 0;
            
            // Both buttons start hidden; FixedUpdate shows them once a product, or a license and a
            // user, are chosen.
            randomeLicenseBTN.SetActive(false);
            saveLicenseBTN.SetActive(false);
            if (LicenseSubscription.isOn)
            {

                isSubscription = 1;
                subType.gameObject.SetActive(true);
                LicensSubStartDate.gameObject.SetActive(true);
                LicensSubEndDate.gameObject.SetActive(true);
                LicensSubCheckedDate.gameObject.SetActive(true);

                LicensSubStartDateText.gameObject.SetActive(true);
                LicensSubEndDateText.gameObject.SetActive(true);
                LicensSubCheckedDateText.gameObject.SetActive(true);
            }
            else
            {
                isSubscription = 0;
                subType.gameObject.SetActive(false);
                LicensSubStartDate.gameObject.SetActive(false);
                LicensSubEndDate.gameObject.SetActive(false);
                LicensSubCheckedDate.gameObject.SetActive(false);

                LicensSubStartDateText.gameObject.SetActive(false);
                LicensSubEndDateText.gameObject.SetActive(false);
                LicensSubCheckedDateText.gameObject.SetActive(false);
            }
            // The start and checked dates are read-only, while the end date can still be edited
            // before saving.
            LicensSubStartDate.interactable =false;
            LicensSubCheckedDate.interactable = false;
            // This format must match the ParseExact pattern in SaveThisLicense, or saving a
            // subscription throws FormatException.
            LicensSubStartDate.text = System.DateTime.UtcNow.ToString("dd/MM/yyyy H:mm:ss");
            // subTypeInt is still 0 here, so the default end is one week ahead: now plus 604800
            // seconds. The end date is filled in only here.
            LicensSubEndDate.text = UnixTimeStampToDateTime(addSubLienghtToSubEnd()).ToString("dd/MM/yyyy H:mm:ss");
            // The checked date starts as "0" and is posted as this text without changes.
            LicensSubCheckedDate.text = (0).ToString();
        }
        /// <summary>
        /// Runs every physics step and works as a poll. Each load flag gates a one-time rebuild, so
        /// work done here repeats only while a flag stays at the value it checks.
        /// </summary>
        private void FixedUpdate()
        {
            subTypeInt = subType.value;

            if (lID > 0 && usertID > 0)
            {
                saveLicenseBTN.SetActive(true);
            }
            // A shared flag value of 1 means fresh product JSON is waiting; setting it to 2 below
            // makes the rebuild run once per load.
            if (Default_Settings.Instance.LoadedProducts == 1)
            {

                ProductJson playerData = JsonUtility.FromJson<ProductJson>(Default_Settings.Instance.ArrayProducts);
                productdictionary.Clear();
                productDropdown.ClearOptions();

                // The placeholder at index 0 maps to "0", so choosing it sets productID to 0 and
                // hides the random-license button.
                productdictionary.Add("Select product","0");
                for (int i = 0; i < playerData.records.Count; i++)
                {

             
                    productdictionary.Add(playerData.records[i].product + "", playerData.records[i].id + "");
                }
                if (productDropdown != null)
                {
            
                  
                    productDropdown.AddOptions(productdictionary.Keys.ToList());
                    productDropdown.onValueChanged.AddListener(delegate
                    {
                        ProductDropdownValueChanged(productDropdown);
                    });
                }
                HaveProductSelected = 0;
                productDropdown.value = 0;
                Default_Settings.Instance.LoadedProducts = 2;
                LoadedProducts = Default_Settings.Instance.LoadedProducts;
            }
            if (LoadedProducts == 2)
            {
                ProductJson playerData = JsonUtility.FromJson<ProductJson>(Default_Settings.Instance.ArrayProducts);
                // Preselects only when nothing is selected yet and an id to restore is set.
                // LoadedProducts becomes 3 only inside this branch, so the check repeats each step
                // until LoadedproductID is above zero.
                if (HaveProductSelected == 0 && LoadedproductID > 0)
                {
                   
                    for (int i = 0; i < playerData.records.Count; i++)
                    {
                        // Each record is compared against the loaded id; the helper adds 1 to the
                        // record index to skip the placeholder entry.
                        GetProductIndexByName(productDropdown, playerData.records[i].id, LoadedproductID, i);
                    }
                   
                    LoadedProducts = 3;
                }
               
                
            }
            if (Default_Settings.Instance.LoadedUsers == 1)
            {
         
                userJson playerData = JsonUtility.FromJson<userJson>(Default_Settings.Instance.ArrayUsers);
                dictionary.Clear();
                userDropdown.ClearOptions();

                dictionary.Add("Select User", "0");
                for (int i = 0; i < playerData.records.Count; i++)
                {
                  
                    dictionary.Add(playerData.records[i].username + "", playerData.records[i].id + "");
                }
                if (userDropdown != null)
                {
              
                    userDropdown.AddOptions(dictionary.Keys.ToList());
                    userDropdown.onValueChanged.AddListener(delegate
                    {
                        DropdownValueChanged(userDropdown);
                    });
                }
                HaveUserSelected = 0;
                userDropdown.value = 0;
                Default_Settings.Instance.LoadedUsers = 2;
                Loaded = Default_Settings.Instance.LoadedUsers;
            }
            if (Loaded == 2)
            {
                userJson playerData = JsonUtility.FromJson<userJson>(Default_Settings.Instance.ArrayUsers);
                if (HaveUserSelected == 0 && LoadedusertID > 0)
                {
                   
                    for (int i = 0; i < playerData.records.Count; i++)
                    {
                        GetIndexByName(userDropdown, playerData.records[i].id, LoadedusertID, i);
                    }
                    Loaded = 3;
                }
               
               
            }
            // Visibility is applied again every step so that switching the subscription toggle
            // shows or hides the date fields straight away.
            if (LicenseSubscription.isOn)
            {

                isSubscription = 1;
                subType.gameObject.SetActive(true);
                LicensSubStartDate.gameObject.SetActive(true);
                LicensSubEndDate.gameObject.SetActive(true);
                LicensSubCheckedDate.gameObject.SetActive(true);

                LicensSubStartDateText.gameObject.SetActive(true);
                LicensSubEndDateText.gameObject.SetActive(true);
                LicensSubCheckedDateText.gameObject.SetActive(true);
            }
            else
            {
                isSubscription = 0;
                subType.gameObject.SetActive(false);
                LicensSubStartDate.gameObject.SetActive(false);
                LicensSubEndDate.gameObject.SetActive(false);
                LicensSubCheckedDate.gameObject.SetActive(false);

                LicensSubStartDateText.gameObject.SetActive(false);
                LicensSubEndDateText.gameObject.SetActive(false);
                LicensSubCheckedDateText.gameObject.SetActive(false);
            }

            if (LicenseActive.isOn)
            {
                Active = 1;
            }
            else
            {
                Active = 0;
            }
            // A random license can be requested only for a real product, not for the placeholder
            // whose id is 0.
            if (productID>0)
            {
                randomeLicenseBTN.SetActive(true);
            }
            else
            {
                randomeLicenseBTN.SetActive(false);
            }
        }
        public void GetRandomLicense()
        {

            StartCoroutine(DoGetRandomLicense());
        }
        /// <summary>
        /// Posts the product id, the admin key and option "randomlicense". On success it stores the
        /// returned license id and code.
        /// </summary>
        IEnumerator DoGetRandomLicense()
        {
            WWWForm form;

            

            form = new WWWForm();
            form.AddField("pID", productID);
            form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);
            form.AddField("option", "randomlicense");
          
            UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "licenses.php", form);
            yield return www.SendWebRequest();

            bool hasError = false;
            switch (www.result)
            {
                case UnityWebRequest.Result.ConnectionError:
                case UnityWebRequest.Result.DataProcessingError:
                    Debug.LogError(" Error: " + www.error);
                    hasError = true;
                    break;
                case UnityWebRequest.Result.ProtocolError:
                    Debug.LogError(" HTTP Error: " + www.error);
                    hasError = true;
                    break;
                case UnityWebRequest.Result.Success:
                    hasError = false;
                    break;
            }

            if (hasError)
            {
                ServerMessage.text = www.error;
                Debug.Log(www.error);
            }
            else
            {
                
                // Only the first record of the response is read; its id becomes lID and its code
                // fills the license field.
                LicenseJson playerData = JsonUtility.FromJson<LicenseJson>(www.downloadHandler.text);
                lID = playerData.records[0].id;
                
               
                LicensCode.GetComponent<InputField>().text = playerData.records[0].license;
                // Locks the code after the fetch. With lID now above zero, picking a user makes
                // FixedUpdate show the save button.
                LicensCode.interactable = false;
            }

        }
        /// <summary>
        /// j is the index of the record, and the added 1 skips "Select User". For example, a match
        /// at record 2 sets the dropdown to 3. A changed Dropdown.value fires onValueChanged, so
        /// DropdownValueChanged then sets usertID.
        /// </summary>
        public void GetIndexByName(Dropdown newDropdown,int selecteduid, int loadeduid,int j)
        {
            j++;
            if (loadeduid == selecteduid)
            {
                
                HaveUserSelected = 1;
                newDropdown.value = j;
            }

        }
        public void GetProductIndexByName(Dropdown newDropdown, int selectedpid, int loadedpid, int j)
        {
            j++;
            if (loadedpid == selectedpid)
            {
                
                HaveProductSelected = 1;
                newDropdown.value = j;
            }

        }
        void ProductDropdownValueChanged(Dropdown newDropdown)
        {
            // ElementAt walks the dictionary values to the position given by the dropdown index,
            // so entry 0 gives "0" and productID 0.
            productRealValue = productdictionary.Values.ElementAt(newDropdown.value);
            productID = int.Parse(productRealValue);
        }
        void DropdownValueChanged(Dropdown newDropdown)
        {
            realValue = dictionary.Values.ElementAt(newDropdown.value);
            usertID = int.Parse(realValue);
        }


     

        /// <summary>
        /// Returns the subscription end as Unix seconds from now. A week is 7 × 86400 = 604800, a
        /// month is 30 days = 2592000 and a year is 365 days = 31536000. Any other subTypeInt
        /// returns 0, which is 1970-01-01.
        /// </summary>
        public int addSubLienghtToSubEnd()
        {
            int val = 0;
            if (subTypeInt == 0)
            {
                val = (int)UnixTimeNow(System.DateTime.UtcNow) + 604800; // 1 week
            }
            else if (subTypeInt == 1)
            {
                val = (int)UnixTimeNow(System.DateTime.UtcNow) + 2592000; // 1 month
            }
            else if (subTypeInt == 2)
            {
                val = (int)UnixTimeNow(System.DateTime.UtcNow) + 31536000; //1 year
            }

            return val;
        }

        /// <summary>
        /// Counts whole seconds since 1970-01-01 00:00:00; the cast to long drops any fraction of a
        /// second.
        /// </summary>
        public long UnixTimeNow(DateTime date)
        {
            var timeSpan = (date - new DateTime(1970, 1, 1, 0, 0, 0));
            return (long)timeSpan.TotalSeconds;
        }

       
        /// <summary>
        /// Turns Unix seconds back into a DateTime; for example, 604800 becomes 1970-01-08
        /// 00:00:00.
        /// </summary>
        public static DateTime UnixTimeStampToDateTime(long unixTimeStamp)
        {
            DateTime dateTime = new DateTime(1970, 1, 1, 0, 0, 0, 0);
            dateTime = dateTime.AddSeconds(unixTimeStamp);
            return dateTime;
        }

        public void DoSaveLicense()
        {
            StartCoroutine(SaveThisLicense());
        }
        /// <summary>
        /// Posts the license update to licenses.php. For a license that is not a subscription, both
        /// timestamps stay 0. An end date edited into another format throws in ParseExact, and the
        /// coroutine stops before posting.
        /// </summary>
        IEnumerator SaveThisLicense()
        {

            
                long unixTimestampEnd = 0;
                long unixTimestampStart = 0;
                WWWForm form;
            if (isSubscription == 1)
            {
                // With a null provider, ParseExact uses the current culture for the separators.
                DateTime newDateTimeEnd = System.DateTime.ParseExact(LicensSubEndDate.text, "dd/MM/yyyy H:mm:ss", null);
                unixTimestampEnd = UnixTimeNow(newDateTimeEnd);
              

                DateTime newDateTimeStart = System.DateTime.ParseExact(LicensSubStartDate.text, "dd/MM/yyyy H:mm:ss", null);
                unixTimestampStart = UnixTimeNow(newDateTimeStart);
            }
               

                form = new WWWForm();
                form.AddField("lID", lID);
                form.AddField("usertID", usertID);
                form.AddField("LicenseActive", Active);
                form.AddField("LicenseSubStart", unixTimestampStart.ToString());
                form.AddField("LicenseSubEnd", unixTimestampEnd.ToString());
                form.AddField("LicenseIsSub", isSubscription);
                form.AddField("LicenseSubCheckedDate", LicensSubCheckedDate.text);
                form.AddField("LicenseSubType", subType.value);
                form.AddField("option", "updatelicense");
                form.AddField("admin_api_key", Default_Settings.Instance.hiddenKey);
                UnityWebRequest www = UnityWebRequest.Post(Default_Settings.Instance.SiteToPostURL + "licenses.php", form);
                yield return www.SendWebRequest();
                switch (www.result)
                {
                    case UnityWebRequest.Result.Success:
                       

                        break;
                    case UnityWebRequest.Result.ConnectionError:
                       

                        break;
                    case UnityWebRequest.Result.ProtocolError:
                       

                        break;
                    case UnityWebRequest.Result.DataProcessingError:
                        break;
                }
           

                ServerMessage.text = "License Update complete!";
                // The message stays for four seconds; after that the form fields are cleared, the
                // active toggle is reset to on, and the menu returns home with itemID reset to 0.
                yield return new WaitForSeconds(4f);
                ServerMessage.text = "";
                Username.text = "";
                LicensCode.text = "";
                LicenseActive.isOn = true;
                MainMenu.Instance.GoHome();
                Default_Settings.Instance.itemID = 0;
           
        }
    }
}
