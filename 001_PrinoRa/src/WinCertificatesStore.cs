/*
 * Searches the My certificate stores of the local machine and then the current user for a
 * certificate by subject text or serial number. It can also check for a CNPJ carried in one of the
 * certificate's extensions. Each search copies a store's certificates into a collection and tests
 * them in turn. CertificateToXMLText renders a certificate as an XML fragment, escaping every
 * value through EncodingHelper.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;

namespace PrinoRa
{
	public class WinCertificatesStore
	{
		private const string SINGLE_SPACE = " ";

		/// <summary>
		/// The store is opened read-only and closed in finally, so it is released even if copying
		/// throws; the returned collection outlives the store.
		/// </summary>
		public X509Certificate2Collection ListCertificatesOnStore( StoreLocation storeLocation, StoreName storeName )
		{
			X509Certificate2Collection certs = null;

			X509Store store = new X509Store( storeName, storeLocation );
			store.Open( OpenFlags.ReadOnly );

			try
			{
				// A copy, since under Mono Close empties the store's own collection.
				certs = new X509Certificate2Collection( store.Certificates );
			}
			finally
			{
				store.Close();
			}

			return certs;
		}

		public X509Certificate2 FindCertificateBySubjOrSerial( string subjectName, StoreLocation storeLocation, StoreName storeName, string CNPJHex )
		{
			X509Certificate2 certMatched = null;
			X509Certificate2Collection certs = ListCertificatesOnStore( storeLocation, storeName );
			bool cnpjMatched = false;
			bool found = false;
			AsnEncodedData asnData = null;
			string[] extensionFields = null;
			string cnpjFromCertificate = string.Empty;

			// Spaces are removed only for the serial-number form; the subject search below uses
			// the trimmed text with its spaces kept.
			string strCompare = subjectName.Trim();
			while( strCompare.IndexOf( SINGLE_SPACE ) > -1 )
				strCompare = strCompare.Replace( SINGLE_SPACE, string.Empty );

			string serialNumberOnly;
			// For example, "SerialNumber = 0A1B" yields "0A1B". The 13-character prefix is matched
			// in any letter case.
			serialNumberOnly = strCompare.ToUpper().StartsWith( "SERIALNUMBER=" ) ? strCompare.Substring( 13 ) : string.Empty;

			foreach( X509Certificate2 cert in certs )
			{
				// Serial numbers must match exactly, letter case included. A subject matches when
				// the certificate subject contains the given text, ignoring case. The first
				// certificate that passes this and the CNPJ check is returned.
				found = ( serialNumberOnly != string.Empty ) ? cert.SerialNumber == serialNumberOnly : ( cert.Subject.Trim().ToUpper().IndexOf( subjectName.Trim().ToUpper() ) > -1 );
				if( found )
				{
					// An empty CNPJHex accepts the first certificate that matches by subject or
					// serial.
					if( CNPJHex == string.Empty )
					{
						cnpjMatched = true;
					}
					else
					{
						string checkedCNPJ;
						// For a CNPJ of digits, the first 23 characters are its first eight
						// characters as spaced hex pairs. For example, "31 32 33 34 35 36 37 38"
						// becomes "3132333435363738".
						checkedCNPJ = CNPJHex.Substring( 0, Math.Min( 23, CNPJHex.Length ) ).Trim();
						while( checkedCNPJ.IndexOf( SINGLE_SPACE ) > -1 )
							checkedCNPJ = checkedCNPJ.Replace( SINGLE_SPACE, string.Empty );

						foreach( X509Extension Ext in cert.Extensions )
						{
							asnData = new AsnEncodedData( Ext.Oid, Ext.RawData );

							extensionFields = asnData.Format( false ).Split( ",".ToCharArray() );

							// Only comma-separated fields that mention OID 2.16.76.1.3.3 are
							// tested, and with its spaces removed a field must contain the hex
							// run. The break leaves only this field loop, but the flag it set
							// makes the certificate match.
							for( int i = 0; i < extensionFields.Length; i++ )
								if( extensionFields[ i ].IndexOf( "2.16.76.1.3.3" ) != -1 )
								{
									cnpjFromCertificate = extensionFields[ i ].Trim();
									while( cnpjFromCertificate.IndexOf( SINGLE_SPACE ) > -1 )
										cnpjFromCertificate = cnpjFromCertificate.Replace( SINGLE_SPACE, string.Empty );

									if( cnpjFromCertificate.IndexOf( checkedCNPJ ) != -1 )
									{
										cnpjMatched = true;
										break;
									}
								}
						}
					}

					if( cnpjMatched )
					{
						certMatched = cert;
						break;
					}
				}
			}

			return certMatched;
		}

		public string CertificateToXMLText( X509Certificate2 Cert, bool Detailed )
		{
			string CertStr = string.Empty;
			EncodingHelper helper = null;
			AsnEncodedData asnData = null;
			string[] extensionFields = null;

			string CNPJ = string.Empty;

			// A null certificate yields an empty string rather than an empty element.
			if( Cert != null )
			{
				helper = new EncodingHelper();

				CertStr = CertStr + "<Certficate>" + Environment.NewLine;
				CertStr = CertStr + "<SubjectName>" + helper.XMLString( Cert.SubjectName.Name ) + "</SubjectName>" + Environment.NewLine;
				CertStr = CertStr + "<HasPrivateKey>" + helper.XMLString( Cert.HasPrivateKey.ToString() ) + "</HasPrivateKey>" + Environment.NewLine;
				// Dates are written as day/month/year and hours:minutes:seconds, with a comma
				// before the milliseconds; the quoted separators stay fixed whatever the culture.
				CertStr = CertStr + "<NotBefore>" + helper.XMLString( String.Format( "{0:dd'/'MM'/'yyyy' 'HH':'mm':'ss','fff}", Cert.NotBefore ) ) + "</NotBefore>" + Environment.NewLine;
				CertStr = CertStr + "<NotAfter>" + helper.XMLString( String.Format( "{0:dd'/'MM'/'yyyy' 'HH':'mm':'ss','fff}", Cert.NotAfter ) ) + "</NotAfter>" + Environment.NewLine;
				CertStr = CertStr + "<SerialNumber>" + helper.XMLString( Cert.SerialNumber ) + "</SerialNumber>" + Environment.NewLine;

				foreach( X509Extension Ext in Cert.Extensions )
				{
					asnData = new AsnEncodedData( Ext.Oid, Ext.RawData );

					extensionFields = asnData.Format( false ).Split( ",".ToCharArray() );

					for( int i = 0; i < extensionFields.Length; i++ )
						if( extensionFields[ i ].IndexOf( "2.16.76.1.3.3" ) != -1 )
						{
							if( CNPJ != string.Empty )
								CNPJ += " / ";
							CNPJ += extensionFields[ i ];
						}
				}
				// Every field naming OID 2.16.76.1.3.3, across all extensions, is joined with " /
				// ", and the element is written empty when none is found.
				CertStr = CertStr + "<on21676133>" + helper.XMLString( CNPJ ) + "</on21676133>" + Environment.NewLine;

				if( Detailed )
				{
					CertStr = CertStr + "<FriendlyName>" + helper.XMLString( Cert.PublicKey.Oid.FriendlyName ) + "</FriendlyName>" + Environment.NewLine;
					CertStr = CertStr + "<Archived>" + helper.XMLString( Cert.Archived.ToString() ) + "</Archived>" + Environment.NewLine;
					CertStr = CertStr + "<IssuerName>" + helper.XMLString( Cert.IssuerName.Name ) + "</IssuerName>" + Environment.NewLine;
					// PublicKey.Key reads only RSA and DSA keys; an elliptic-curve key (1.2.840.10045.2.1)
					// gives its algorithm name instead.
					CertStr = CertStr + "<PublicKeyAlgorithm>" + helper.XMLString( Cert.PublicKey.Oid.Value == "1.2.840.10045.2.1" ? Cert.PublicKey.Oid.FriendlyName : Cert.PublicKey.Key.SignatureAlgorithm ) + "</PublicKeyAlgorithm>" + Environment.NewLine;
					CertStr = CertStr + "<PublicKeyFormat>" + helper.XMLString( Cert.PublicKey.EncodedKeyValue.Format( false ) ) + "</PublicKeyFormat>" + Environment.NewLine;
					CertStr = CertStr + "<Thumbprint>" + helper.XMLString( Cert.Thumbprint ) + "</Thumbprint>" + Environment.NewLine;
					CertStr = CertStr + "<Version>" + helper.XMLString( Cert.Version.ToString() ) + "</Version>" + Environment.NewLine;
				}

				CertStr = CertStr + "</Certficate>" + Environment.NewLine;
			}

			return CertStr;
		}

		public X509Certificate2 GetCertificate( string subjectName, string CNPJHex )
		{
			X509Certificate2 selectedCertificate = null;

			WinCertificatesStore store = new WinCertificatesStore();

			// LocalMachine is searched first, so a match there wins over one in CurrentUser; null
			// means neither store matched.
			selectedCertificate = store.FindCertificateBySubjOrSerial( subjectName, StoreLocation.LocalMachine, StoreName.My, CNPJHex );
			if( selectedCertificate == null )
				selectedCertificate = store.FindCertificateBySubjOrSerial( subjectName, StoreLocation.CurrentUser, StoreName.My, CNPJHex );

			return selectedCertificate;
		}
	}
}
