/*
 * Derives a CNPJ of up to 14 characters and its hex rendering, either from the given identifier
 * or, when that is blank, from an XML file. One pass over the file collects the first id
 * attribute, the first version attribute and a document type guessed from element names. For some
 * types, it builds the identifier from an element's text instead. The identifier's prefix, version
 * and type then pick where the 14 characters are cut.
 */
using System;
using System.Xml;

namespace PrinoRa
{
	internal abstract class CNPJFromXmlFile
	{
		private enum xmlType { XMLT_UNKNOWN, XMLT_CANCEL, XMLT_INUT, XMLT_DPEC, XMLT_CCE, XMLT_DPEC_QRY, XMLT_NFEDEST, XMLT_DOWNLNFE }
		private const string SINGLE_SPACE = " ";

		/// <summary>
		/// CNPJ is always overwritten, but CNPJHex is appended to, so any text it already holds
		/// stays in front of the hex.
		/// </summary>
		public static void Get( string XMLSourceFile, string IDNFFromParam, ref string CNPJ, ref string CNPJHex )
		{
			string xmlVersionAttrValue = string.Empty;
			string baseValue = string.Empty;
			xmlType xmlT = xmlType.XMLT_UNKNOWN;

			CNPJ = IDNFFromParam.Trim();

			if( CNPJ == string.Empty )
			{
				using( XmlTextReader xmlReader = new XmlTextReader( XMLSourceFile ) )
				{
					// A null resolver keeps the reader from fetching DTDs or other external
					// resources that the file refers to.
					xmlReader.XmlResolver = null;

					// The scan ends once both an id and a version are held, or at end of file, so
					// the type comes only from elements read before then.
					while( ( CNPJ == string.Empty || xmlVersionAttrValue == string.Empty ) && xmlReader.Read() )
					{
						if( xmlReader.HasAttributes )
						{
							if( CNPJ == string.Empty )
							{
								if( xmlReader.GetAttribute( "id" ) != null )
								{
									CNPJ = xmlReader.GetAttribute( "id" );
								}
								else
									if( xmlReader.GetAttribute( "Id" ) != null )
									{
										CNPJ = xmlReader.GetAttribute( "Id" );
									}
									else
										if( xmlReader.GetAttribute( "iD" ) != null )
										{
											CNPJ = xmlReader.GetAttribute( "iD" );
										}
										else
											if( xmlReader.GetAttribute( "ID" ) != null )
											{
												CNPJ = xmlReader.GetAttribute( "ID" );
											}
							}

							if( xmlVersionAttrValue == string.Empty )
							{
								if( xmlReader.GetAttribute( "versao" ) != null )
								{
									xmlVersionAttrValue = xmlReader.GetAttribute( "versao" );
								}
								else
									if( xmlReader.GetAttribute( "Versao" ) != null )
									{
										xmlVersionAttrValue = xmlReader.GetAttribute( "Versao" );
									}
									else
										if( xmlReader.GetAttribute( "VERSAO" ) != null )
										{
											xmlVersionAttrValue = xmlReader.GetAttribute( "VERSAO" );
										}
							}
						}

						if( xmlT == xmlType.XMLT_UNKNOWN )
						{
							if( xmlReader.LocalName.Trim().ToLower().EndsWith( "inutnfe" ) )
							{
								xmlT = xmlType.XMLT_INUT;
							}
							else
								if( xmlReader.LocalName.Trim().ToLower().EndsWith( "cancnfe" ) )
								{
									xmlT = xmlType.XMLT_CANCEL;
								}
								else
									if( xmlReader.LocalName.Trim().ToLower().EndsWith( "envdpec" ) )
									{
										xmlT = xmlType.XMLT_DPEC;
									}
									else
										if( xmlReader.LocalName.Trim().ToLower().EndsWith( "consdpec" ) )
										{
											xmlT = xmlType.XMLT_DPEC_QRY;
										}
										else
											if( xmlReader.LocalName.Trim().ToLower().EndsWith( "envevento" ) )
											{
												xmlT = xmlType.XMLT_CCE;
											}
											else
												if( xmlReader.LocalName.Trim().ToLower().EndsWith( "downloadnfe" ) )
												{
													xmlT = xmlType.XMLT_DOWNLNFE;
												}
												else
													if( xmlReader.LocalName.Trim().ToLower().EndsWith( "consnfedest" ) )
													{
														xmlT = xmlType.XMLT_NFEDEST;
													}
						}

						if( xmlT == xmlType.XMLT_DPEC_QRY && xmlReader.LocalName.Trim().ToLower().EndsWith( "chnfe" ) )
						{
							xmlReader.Read();
							baseValue = xmlReader.Value;
							CNPJ = "NFe" + baseValue;
						}
						else
							if( ( xmlT == xmlType.XMLT_DOWNLNFE || xmlT == xmlType.XMLT_NFEDEST ) && xmlReader.LocalName.Trim().ToLower().EndsWith( "cnpj" ) )
							{
								xmlReader.Read();
								baseValue = xmlReader.Value;
								// Padding puts the CNPJ text at index 9, where the NFE branch
								// below cuts it. For example, 14 digits give a 47-character value
								// whose characters 9 to 22 are the CNPJ.
								CNPJ = "NFe000000" + baseValue + "000000000000000000000000";
							}
					}
				}
			}

			// Values under 14 characters, including an empty one, are returned as they are with no
			// hex. Prefixes are compared ignoring case and in this order.
			if( !( CNPJ == string.Empty || CNPJ.Length < 14 ) )
			{
				if( CNPJ.Substring( 0, 3 ).ToUpper() == "NFE" )
				{
					// Math.Min keeps each cut inside the string: a value 20 characters long yields
					// only 11 characters here.
					CNPJ = CNPJ.Substring( 9, Math.Min( 14, CNPJ.Length - 9 ) );
				}
				else
					if( CNPJ.Substring( 0, 4 ).ToUpper() == "DPEC" )
					{
						CNPJ = CNPJ.Substring( 4, Math.Min( 14, CNPJ.Length - 4 ) );
					}
					else
						if( CNPJ.Substring( 0, 2 ).ToUpper() == "ID" )
						{
							if( xmlVersionAttrValue == "2.00" && xmlT == xmlType.XMLT_CANCEL )
							{
								CNPJ = CNPJ.Substring( 8, Math.Min( 14, CNPJ.Length - 8 ) );
							}
							else
								if( ( xmlVersionAttrValue == "2.00" || xmlVersionAttrValue == "3.10" || xmlVersionAttrValue == "4.00" ) && xmlT == xmlType.XMLT_INUT )
								{
									CNPJ = CNPJ.Substring( 6, Math.Min( 14, CNPJ.Length - 6 ) );
								}
								else
									if( xmlVersionAttrValue == "1.00" && xmlT == xmlType.XMLT_CCE )
									{
										CNPJ = CNPJ.Substring( 14, Math.Min( 14, CNPJ.Length - 14 ) );
									}
									else
									{
										// In the fallback, an ID value of at least 46 characters,
										// such as ID plus a 44-character key, is cut from index 8;
										// shorter ones are cut from index 4.
										int startFrom = CNPJ.Length >= 46 ? 8 : 4;
										CNPJ = CNPJ.Substring( startFrom, Math.Min( 14, CNPJ.Length - startFrom ) );
									}
						}
						else
						{
							CNPJ = CNPJ.Substring( 0, Math.Min( 14, CNPJ.Length ) );
						}


				for( int i = 0; i < CNPJ.Length; i++ )
				{
					char x = Convert.ToChar( CNPJ.Substring( i, 1 ) );
					// Each character code is written in lowercase hex, separated by spaces, so
					// "12" ends up as "31 32" after the final Trim.
					CNPJHex = CNPJHex + SINGLE_SPACE + Convert.ToString( Convert.ToInt32( x ), 16 );
				}

				CNPJHex = CNPJHex.Trim();
			}
		}
	}
}
