// Stand-in for the Nevron controls' licence manager. It only keeps the licence it is given: the stand-in controls
// need no licence, and no key is checked or made here.
namespace Nevron
{
    public class NLicense
    {
        public NLicense(string key) { Key = key; }
        public string Key { get; }
    }

    public class NLicenseManager
    {
        public static NLicenseManager Instance { get; } = new NLicenseManager();
        public NLicense License { get; private set; }
        public bool LockLicense { get; set; }
        public void SetLicense(NLicense license)
        {
            if (!LockLicense) License = license;
        }
    }

    public enum HorzAlign { Left, Center, Right }
    public enum VertAlign { Top, Center, Bottom }
}
