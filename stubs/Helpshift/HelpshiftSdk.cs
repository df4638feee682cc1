// Stand-in for the Helpshift SDK (Helpshift), written for this project; not Helpshift's code.
using UnityEngine;

namespace Helpshift
{
    /// <summary>Help writes a line to the log.</summary>
    public class HelpshiftSdk
    {
        private static HelpshiftSdk instance;

        public static HelpshiftSdk getInstance()
        {
            return instance ?? (instance = new HelpshiftSdk());
        }

        public void install()
        {
            Debug.Log("Helpshift: install");
        }

        public void showFAQs()
        {
            Debug.Log("Helpshift: showFAQs");
        }

        public void onApplicationQuit()
        {
        }
    }
}
