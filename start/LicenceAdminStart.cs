using System.IO;
using LMP_AddLicenseToUser;
using LMP_MainMenu;
using LMP_Settings;
using UnityEngine;
using UnityEngine.UI;

namespace IVEStart
{
    // The start's licence-admin mode: the scene of the LMP admin screen AddLicenseToUser, built in code. The
    // screen's serialized uGUI references, each object named as its field (the names `click` and `set` take);
    // the buttons call the screen as their onClick would; Default_Settings (the lists from the file named by
    // LMP_DATA, the server LMP_SERVER_URL) and MainMenu as scene objects. Then the frame loop runs the commands.
    public static class LicenceAdminStart
    {
        public static int Run(TextReader commands)
        {
            var canvas = new GameObject("Canvas");
            canvas.SetActive(false);
            Add<Default_Settings>(canvas, "Default_Settings");
            Add<MainMenu>(canvas, "MainMenu");
            var screen = Add<AddLicenseToUser>(canvas, "AddLicenseToUser");
            var go = screen.gameObject;
            screen.Username = Add<Text>(go, "Username");
            screen.userDropdown = Add<Dropdown>(go, "userDropdown");
            screen.productDropdown = Add<Dropdown>(go, "productDropdown");
            screen.LicensCode = Add<InputField>(go, "LicensCode");
            screen.LicenseActive = Add<Toggle>(go, "LicenseActive");
            screen.LicenseActive.isOn = true;
            screen.LicenseSubscription = Add<Toggle>(go, "LicenseSubscription");
            screen.subType = Add<Dropdown>(go, "subType");
            screen.subType.AddOptions(new System.Collections.Generic.List<string> { "1 week", "1 month", "1 year" });
            screen.LicensSubStartDateText = Label(go, "LicensSubStartDateText", "Start");
            screen.LicensSubStartDate = Add<InputField>(go, "LicensSubStartDate");
            screen.LicensSubEndDateText = Label(go, "LicensSubEndDateText", "End");
            screen.LicensSubEndDate = Add<InputField>(go, "LicensSubEndDate");
            screen.LicensSubCheckedDateText = Label(go, "LicensSubCheckedDateText", "Checked");
            screen.LicensSubCheckedDate = Add<InputField>(go, "LicensSubCheckedDate");
            screen.randomeLicenseBTN = Button(go, "randomeLicenseBTN", "Random licence", screen.GetRandomLicense);
            screen.saveLicenseBTN = Button(go, "saveLicenseBTN", "Save licence", screen.DoSaveLicense);
            screen.ServerMessage = Add<Text>(go, "ServerMessage");

            // As the scene loads: Awake and OnEnable now, Start at the first frame.
            canvas.SetActive(true);
            StandIn.Host.Run(commands);
            return StandIn.Host.HadError ? 1 : 0;
        }

        static T Add<T>(GameObject parent, string name) where T : Component
        {
            var go = new GameObject(name);
            go.transform.SetParent(parent.transform, false);
            return go.AddComponent<T>();
        }

        static GameObject Label(GameObject parent, string name, string text)
        {
            var label = Add<Text>(parent, name);
            label.text = text;
            return label.gameObject;
        }

        static GameObject Button(GameObject parent, string name, string text, UnityEngine.Events.UnityAction onClick)
        {
            var button = Add<Button>(parent, name);
            button.onClick.AddListener(onClick);
            Label(button.gameObject, "Text", text);
            return button.gameObject;
        }
    }
}
