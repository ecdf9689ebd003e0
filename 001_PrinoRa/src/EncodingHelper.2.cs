namespace PrinoRa
{
    class EncodingHelper
    {
        /// <summary>
        /// Builds the escaped copy one character at a time; every character not listed below is
        /// copied unchanged, and an empty input returns an empty string.
        /// </summary>
        public string XMLString(string text)
        {
          string ret = "";
          int i;
          string ch;
            for (i = 0; i < text.Length; i++) {
              //oem Characters according to http://msdn.microsoft.com/en-us/library/xw7k2785.aspx
              switch (text.Substring(i, 1))
              {
                case "ª": ch = "&#170;";break;
                case "º": ch = "&#186;";break;
                case "Ç": ch = "&#199;";break;
                case "‘": ch = "&#145;";break;
                case "“": ch = "&#147;";break;
    // control chars refer to http://support.microsoft.com/kb/870924. 
    // THIS IS Vital, If not substituted by the Hex code the XML Document will be regarded as malformed.
                case "\x0016": ch = "&#x0016";break;
                default:ch = text.Substring(i, 1);break;
              }
              // Concatenation copies the whole result on each pass, so cost grows with the square
              // of the length.
              ret = ret + ch;
            }
            return ret;
        }
    }
}
