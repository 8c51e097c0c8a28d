/*
 * Builds web page addresses by joining ConstData.webServer with fixed paths. Each getter formats
 * the string on every read, so a change to webServer shows up on the next access.
 */
namespace VelteRo
{
    public static class WebURL
    {
        public static string Notice
        {
            get { return string.Format("{0}/app/info_top.php", ConstData.webServer); }
        }

        public static string Settlement
        {
            get { return string.Format("{0}/shikin.html", ConstData.webServer); }
        }

        public static string Transaction
        {
            get { return string.Format("{0}/tokusyohou.html", ConstData.webServer); }
        }

        public static string Rule
        {
            get { return string.Format("{0}/kiyaku.html", ConstData.webServer); }
        }

        public static string Policy
        {
            get { return string.Format("{0}/privacypolicy.html", ConstData.webServer); }
        }

        public static string Credit
        {
            get { return string.Format("{0}/credit.html", ConstData.webServer); }
        }

        public static string Contact
        {
            get
            {
                // The result ends with code= and no value; any value is appended to the returned
                // string.
                return string.Format("{0}/inquiry/index.php?code=", ConstData.webServer);
            }
        }

        public static string Help
        {
            get { return string.Format("{0}/help.html", ConstData.webServer); }
        }

		public static string FAQ
		{
			get { return string.Format("{0}/faq.html", ConstData.webServer); }
		}

		public static string Store
		{
			get { return string.Format("{0}/if/lmr_market.php?p=a", ConstData.webServer); }
		}

		public static string OfficialTwitter
		{
			// A fixed address, not built from webServer.
			get { return "https://twitter.com/example_official"; }
		}
    }
}
