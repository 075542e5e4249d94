// Stand-in for the LMP licence asset's admin menu (LMP_MainMenu.MainMenu): GoHome returns to its home page,
// which is shown by printing it.
using StandIn;
using UnityEngine;

namespace LMP_MainMenu
{
    public class MainMenu : MonoBehaviour
    {
        static MainMenu instance;

        public static MainMenu Instance
        {
            get
            {
                if (instance == null) instance = new GameObject(nameof(MainMenu)).AddComponent<MainMenu>();
                return instance;
            }
        }

        void Awake()
        {
            if (instance == null) instance = this;
        }

        public void GoHome() => Host.Print("MainMenu: home");
    }
}
