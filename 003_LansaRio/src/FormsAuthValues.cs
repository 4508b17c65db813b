/*
 * Mutable static settings for forms authentication: name, login page path, path and timeout.
 */
namespace LansaRio
{
    public static class FormsAuthValues
    {
        public static string FORM_NAME = ".ME";
        public static string LOGIN_URL = "pages/Login.aspx";
        public static string PATH = "/";
        public static int TIMEOUT = 30;
    }
}
