using System;

namespace PrinoRa
{
	class EncodingHelper
	{
		public string XMLString( string RegularStr )
		{
			// Ampersand goes first, or the later entities would be escaped twice.
			RegularStr = RegularStr.Replace( "&", "&amp;" );
			RegularStr = RegularStr.Replace( "\"", "&quot;" );
			RegularStr = RegularStr.Replace( "'", "&apos;" );
			RegularStr = RegularStr.Replace( ">", "&gt;" );
			RegularStr = RegularStr.Replace( "<", "&lt;" );
			return RegularStr;
		}
	}
}
