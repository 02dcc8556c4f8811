using UnityEngine;
using System;
using System.Collections;
using System.IO;
using System.Text;

/// <summary>
///  Tracks the various versions of the bundles and parses the version.txt file from S3.
///  Also writes version information (version.txt and versionDigest.txt) to the local cache
///  so it can be reloaded and verified on the next run.
/// </summary>
public class BundleVersioning
{
	static readonly string VersionFileName = "Version.txt";
	static readonly string BundleVersionIntegrityFileName = "VersionDigest.txt";
	static readonly string BundleVersionIntegrityKey = "localVersion";

	static int defaultLocalVersion;
	public static int DefaultLocalVersion { get { return defaultLocalVersion; } }
	
	public enum Source : int
	{
		Resource = 0,
		Local	 = 1,
		Remote	 = 2,
		Invalid  = 3,
	};

	public class VersionData
	{
		public Source source;
		public int version;
		//When a Bundle fails it stays flagged until ClearBundleRetrievalErrorState is called.
		public Source retrievalError = Source.Invalid; 
	}
	VersionData[] versionData;
	
	public VersionData this[int index] 
	{
		get { return versionData != null && index >= 0 && index < versionData.Length ? versionData[index] : null; }
	}
	
	
	/// <summary>
	/// Every bundle type starts with a VersionData whose source is Resource (enum default 0) and
	/// version 0.
	/// </summary>
	public BundleVersioning ()
	{
		versionData = new VersionData[(int)Loader.BundleType.Num_Types];
		defaultLocalVersion = AppConfigData.BuildNumber;

		for ( Loader.BundleType i = Loader.BundleType.Data; i < Loader.BundleType.Num_Types; ++i )
		{
			versionData[(int)i] = new VersionData();
		}
	}

	//Attempt to retrieve the Version.txt file from S3 and replace all local versioning data.
	public IEnumerator LoadFromServer ()
	{
		// Cached data is applied first so a failed or offline download still leaves the last
		// verified server choices in place.
		LoadFromDisk();
		
		if ( NativeUtils.IsNetworkAvailable() )
		{
			string URL = AppConfig.GetBundleURLS3() + VersionFileName;
	
			WWW download = new WWW (URL);
		
			yield return download;
		
			if ( download.error == null ) 
			{
				CObjectMap fileData = CObjectMap.CreateObjectRepresentation(download.text);
						
				if ( fileData != null )
				{
					//Store off the new version data.
					ProcessData(fileData);
					// The raw text is cached only after it parsed, so the next run never reloads a
					// file that CObjectMap rejected.
					SaveToDisk(download.text);
				}
			}
		
			download.Dispose();
		}
	}
	
	//Parse that new clean data to populate the version data.
	void ProcessData( CObjectMap fileData )
	{
		for ( Loader.BundleType i = Loader.BundleType.Data; i < Loader.BundleType.Num_Types; ++i )
		{
			int j = (int)i;
			string source = "invalid";
			// An absent key leaves source as "invalid", which matches no case below, so the bundle
			// keeps its previous source.
			fileData.GetValue(i.ToString() + ".source", ".", ref source);
			source = source.ToLower();
			if ( source == Source.Remote.ToString().ToLower() )
			{
				versionData[j].source = Source.Remote;
			}
			else if ( source == Source.Local.ToString().ToLower() )
			{
				versionData[j].source = Source.Local;
			}
			else if ( source == Source.Resource.ToString().ToLower() )
			{
				versionData[j].source = Source.Resource;
			}
			
			// Non-remote bundles are reset to the build number; a remote entry with no version key
			// also falls back to it.
			long version = BundleVersioning.DefaultLocalVersion;
			if( versionData[j].source == Source.Remote )
			{
				fileData.GetValue(i.ToString() + ".version", ".", ref version);
			}
			
			// The version is read as long and narrowed to int; values beyond int range wrap.
			versionData[j].version = (int)version;
		}
	}
	

	void LoadFromDisk ()
	{
		string fileLocation = Application.temporaryCachePath + "/" + VersionFileName;
		
		if ( File.Exists(fileLocation) )
		{
			FileStream fileStream = new FileStream(fileLocation, FileMode.Open, FileAccess.Read, FileShare.Read);
			StreamReader reader = new StreamReader(fileStream, Encoding.UTF8);
			string text = reader.ReadToEnd();

			bool valid = false;
			bool fileExisted = false;
			
			string fullPathVersionFile = Application.temporaryCachePath + "/" + BundleVersioning.BundleVersionIntegrityFileName;
            WELBELIXTamperPrevention WriteProtectionMechanism = WELBELIXTamperPrevention.Create (fullPathVersionFile, ref valid, ref fileExisted);

			byte[] byteArray = Encoding.ASCII.GetBytes(text);
			
			// The cached file is used only when the digest file already existed and the mechanism
			// reports it valid; otherwise the constructor defaults stand.
			if ( WriteProtectionMechanism != null &&
				 valid &&
				 fileExisted &&
				 byteArray != null )
			{
			    // The digest is checked over the ASCII bytes of the text, matching how SaveToDisk
			    // computed it; changing either encoding invalidates every cached file.
			    if( WriteProtectionMechanism.TestDigestForKey (BundleVersioning.BundleVersionIntegrityKey, byteArray, byteArray.Length) )
			    {
					CObjectMap objectMap = CObjectMap.CreateObjectRepresentation(text);
				    if ( objectMap != null ) 
					{
					    ProcessData(objectMap);
					}
			    }
			}

      		reader.Close();
			fileStream.Close();
		}
	}

	void SaveToDisk(string versioningData)
	{
		
		string fileLocation = Application.temporaryCachePath + "/" + VersionFileName;
		StreamWriter writer = File.CreateText(fileLocation);
		writer.Write(versioningData);
		writer.Close();	
		
		bool valid = false;
		bool fileExisted = false;
		
		string fullPathVersionFile = Application.temporaryCachePath + "/" + BundleVersioning.BundleVersionIntegrityFileName;
		// The digest is written after Version.txt, so a crash between the two leaves a text file
		// whose digest check fails on the next load.
		WELBELIXTamperPrevention WriteProtectionMechanism = WELBELIXTamperPrevention.Create (fullPathVersionFile, ref valid, ref fileExisted);
		
		if ( WriteProtectionMechanism != null )
		{
			byte[] byteArray = Encoding.ASCII.GetBytes(versioningData);
			WriteProtectionMechanism.SetDigestForKey (BundleVersioning.BundleVersionIntegrityKey, byteArray, byteArray.Length);
			WriteProtectionMechanism.Persist ();
		}
	}
	
	//Return the source these bundles are derived from.  If failSource is true return the appropriate
	//default if the bundle is not meeting it's requirements.
	public Source GetBundleSource(Loader.BundleType bundle, bool failSource) 
	{
		VersionData data = this[(int)bundle];
		
		// With failSource false the stored source is returned even when the version is below the
		// build or an error is flagged.
		if ( !failSource || ValidateVersionData(data) )
		{
			return data != null ? data.source : Source.Resource;
		}
		else
		{
			if ( data == null )
			{
				return Source.Resource;
			}
			else
			{
				if ( data.retrievalError != Source.Invalid )
				{	//fail down to the previous source.  but remote is the lowest tier other than resources.
					// Falls back one tier below the source that failed: a Remote error gives
					// Local, a Local or Resource error gives Resource.
					return data.retrievalError > Source.Local ? data.retrievalError - 1 : Source.Resource;
				}
				else
				{	//fail source, but prevent remote sources from being used to prevent data down corruption.
					// Without a flagged error, an invalid version (below the build number) caps
					// the source at Local so outdated remote data is not used.
					return (Source)( data.source > Source.Local ? Source.Local : data.source);
				}
			}
		}
	}
	
	//Return the version of these bundles. If failSource is true return the appropriate
	//default if the bundle is not meeting it's requirements. 
	public int GetBundleVersion(Loader.BundleType bundle, bool failSource)
	{
		VersionData data = this[(int)bundle];
		
		// With failSource true a flagged error or a version below the build number yields the
		// build number; with it false the stored version is returned if data exists.
		return ValidateVersionData( data ) || (!failSource && data != null) ? data.version : DefaultLocalVersion;
	}
	
	//Flag these bundle as having an error, but don't lower the source below the defined source.
	public void SetBundleRetrievalErrorState(Loader.BundleType bundle, Source targetSource)
	{
		VersionData data = this[(int)bundle];
		
		// Only lowers the error tier: a new flag replaces the old one only when it is a lower
		// source and not above the bundle's configured source.
		if ( data != null && data.retrievalError > targetSource && targetSource <= data.source )
		{
			data.retrievalError = targetSource;	
		}	
	}
	
	//Clear the error source from the the bundle.  Called before trying again after a failure.
	public void ClearBundleRetrievalErrorState(Loader.BundleType bundle)
	{
		VersionData data = this[(int)bundle];
		if ( data != null )
		{
			data.retrievalError = Source.Invalid;	
		}	
	}
	
	//Validate the retrieval error flag.
	public bool GetBundleRetrievalErrorState(Loader.BundleType bundle)
	{
		VersionData data = this[(int)bundle];
		return data != null ? data.retrievalError != Source.Invalid : false;	
	}

	//Determine whether the version data is valid.
	bool ValidateVersionData(VersionData data)
	{
		// A version equal to the build number counts as valid; anything lower is treated as stale.
		return data != null && data.retrievalError == Source.Invalid && data.version >= DefaultLocalVersion;
	}

	//String representation of the version data.
	public override string ToString()
	{
		string str = string.Empty;
		for ( Loader.BundleType i = Loader.BundleType.Data; i < Loader.BundleType.Num_Types; ++i )
		{
			VersionData versionData = this[(int)i];
			str += i.ToString() + " Bundle: Source " + GetBundleSource(i, false).ToString();
			str += " | Version " + GetBundleVersion(i, false).ToString();
			
			//If there's an error flag or the version is invalid append the failure condition.
			if ( GetBundleRetrievalErrorState(i) || !ValidateVersionData(versionData) )
			{
				str += " | Using " + GetBundleSource(i, true).ToString();
			}
			
			if ( i < Loader.BundleType.Num_Types - 1 )
			{
				str += "\n"; 
			}
		}
		return str;
	}

	//Serialize the data for hand off.
	public byte[] ToByteStream()
	{
		byte[] byteData = null;
		MemoryStream memStream = new MemoryStream();

		// Each bundle adds 8 bytes, the source or the error source then the version, so 10 bundle
		// types give 80 bytes in platform byte order.
		for( Loader.BundleType i = Loader.BundleType.Data; i < Loader.BundleType.Num_Types; ++i )
		{
			int ID = (int)i;
			if ( versionData[ID].retrievalError != Source.Invalid )
			{
				byteData = BitConverter.GetBytes((int)versionData[ID].retrievalError);
			}
			else
			{
				byteData = BitConverter.GetBytes((int)versionData[ID].source);
			}
			if ( byteData != null )
			{
				memStream.Write(byteData, 0, byteData.Length);
			}
	
			byteData = BitConverter.GetBytes(versionData[ID].version);
			if ( byteData != null )
			{
				memStream.Write(byteData, 0, byteData.Length);
			}
		}

		return memStream.ToArray();
	}

	//Compare an incoming byte stream to our own data.
	public bool CompareToByteStream(byte[] bytes, int offset)
	{
		return CompareToByteStream (this.ToByteStream(), 0, bytes, offset);
	}

	//Compre two versioning bytestreams.
	public bool CompareToByteStream(byte[] version1, int offset1, byte[] version2, int offset2)
	{
		if ( version1 == null || version2 == null )
		{
			return false;
		}

		int length = version1.Length;
		// Only the overlapping bytes are compared, so a shorter stream that matches the other's
		// prefix returns true; empty input also returns true.
		while ( offset1 < length && offset2 < version2.Length )
		{
			if ( version1[offset1] != version2[offset2] )
			{
				return false;
			}
			++offset1;
			++offset2;
		}
		
		return true;
	}
}
