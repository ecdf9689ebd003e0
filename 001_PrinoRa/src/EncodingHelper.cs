using System;

namespace PrinoRa
{
	class EncodingHelper
	{
		/// <summary>
		/// Escapes the five XML special characters, then replaces each character listed below by
		/// its character reference; every other character is copied unchanged, and an empty input
		/// returns an empty string.
		/// </summary>
		public string XMLString( string RegularStr )
		{
			// Ampersand goes first, or the later entities would be escaped twice.
			RegularStr = RegularStr.Replace( "&", "&amp;" );
			RegularStr = RegularStr.Replace( "\"", "&quot;" );
			RegularStr = RegularStr.Replace( "'", "&apos;" );
			RegularStr = RegularStr.Replace( ">", "&gt;" );
			RegularStr = RegularStr.Replace( "<", "&lt;" );

			System.Text.StringBuilder ret = new System.Text.StringBuilder( RegularStr.Length );
			string ch;
			for( int i = 0; i < RegularStr.Length; i++ )
			{
				//oem Characters according to http://msdn.microsoft.com/en-us/library/xw7k2785.aspx
				switch( RegularStr.Substring( i, 1 ) )
				{
					case "ª": ch = "&#170;";break;
					case "º": ch = "&#186;";break;
					case "Ç": ch = "&#199;";break;
					case "‘": ch = "&#145;";break;
					case "“": ch = "&#147;";break;
					// control chars refer to http://support.microsoft.com/kb/870924. 
					// THIS IS Vital, If not substituted by the Hex code the XML Document will be regarded as malformed.
					case "\x0016": ch = "&#x0016;";break;
					default: ch = RegularStr.Substring( i, 1 );break;
				}
				ret.Append( ch );
			}
			return ret.ToString();
		}
	}
}
