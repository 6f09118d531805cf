using System;

namespace Hosting
{
    /// <summary>
    /// Remembers in the installation's registry values whether the popup was ever shown.
    /// </summary>
    internal class FacebookPopup
    {
        private const string REGISTRY_VALUE = "Facebook Popup Shown";

        public bool RegistryWriteFailedThisSession { get; private set; }

        public bool HasBeenShownEver
        {
            get { return "1" == GameInstallationRegistry.GetRegistryValue(REGISTRY_VALUE); }
            set
            {
                if (!GameInstallationRegistry.SetRegistryValue(REGISTRY_VALUE, value ? "1" : "0"))
                {
                    RegistryWriteFailedThisSession = true;
                }
            }
        }
    }
}
