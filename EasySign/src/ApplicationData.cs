/*
 * Holds the state of one run: input and output paths, certificate issuer and serial, license data,
 * flags and the last error text. The two path setters turn short ('~') or drive-less paths into
 * full long paths through DOSPathToWPath, which walks the folder tree from the root one component
 * at a time. The name, size and extension getters build a FileInfo on each read and fall back to
 * "" or -1 on an empty path or any exception, logging it through the shared logger. ValidatePerson
 * reads DSLicense, so that data set must be filled and Licensed set before it is called.
 */
using System;
using System.Data;
using System.IO;
using System.Windows.Forms;
using System.Security.Cryptography;
using nsoftware.SecureBlackbox;
using log4net;

namespace EasySign
{
using SBX509=nsoftware.SecureBlackbox.SBX509;
public struct ApplicationData
{
	
	public enum OutputType:int
	{
		File,
		Clipboard
	}
	
	private string _ImputFilePath;
	private string _OutputFilePath;
	private string _State;
	private string _DocumentName;
	private string _Certificate_Issuer;
	private string _Certificate_SN;
	private string _LastErrorMessage;
	
	
	private bool _Licensed;
	private bool _SilentMode;
	
	/// <summary>
	/// Read by ValidatePerson, which looks for a PERSOANA table with an EMAIL column and an
	/// ORGANIZATIE table with a DOMENIU column.
	/// </summary>
	public DataSet DSLicense;

	
	private static readonly log4net.ILog log = LogManager.GetLogger(typeof(ApplicationData));
	private ApplicationData.OutputType _AOutputType;
	private string _SettingsFilePath;
	
	/// <summary>
	/// A struct built with default(ApplicationData) would leave every string and DSLicense null, so
	/// callers need this constructor to get the "" defaults and an empty data set.
	/// </summary>
	public ApplicationData(bool Flag)
	{
		_AOutputType = ApplicationData.OutputType.File;
		_ImputFilePath = "";
		_OutputFilePath = "";
		_DocumentName = "";
		_Certificate_Issuer = "";
		_Certificate_SN = "";
		_State = "";
		_Licensed = false;
		_SilentMode = false;
		_LastErrorMessage = "";
		DSLicense = new DataSet();
		_SettingsFilePath = "";
	}
	
	public ApplicationData.OutputType AOutputType
	{
		get
		{
			return this._AOutputType;
		}
		set
		{
			_AOutputType = value;
		}
	}
	
	public bool Licensed
	{
		get
		{
			return this._Licensed;
		}
		set
		{
			_Licensed = value;
		}
	}
	
	public bool SilentMode
	{
		get
		{
			return this._SilentMode;
		}
		set
		{
			_SilentMode = value;
		}
	}
	
	public string Certificate_Issuer
	{
		get
		{
			return this._Certificate_Issuer;
		}
		set
		{
			_Certificate_Issuer = value;
		}
	}
	
	public string LastErrorMessage
	{
		get
		{
			return this._LastErrorMessage;
		}
		set
		{
			_LastErrorMessage = value;
		}
	}
	
	public string Certificate_SN
	{
		get
		{
			return this._Certificate_SN;
		}
		set
		{
			_Certificate_SN = value;
		}
	}
	
	public string State
	{
		get
		{
			return this._State;
		}
		set
		{
            _State = value;
		}
	}
	
	/// <summary>
	/// 2147483648 bytes is 2^31, that is 2 GiB.
	/// </summary>
	public long MaximumFilesSize
	{
		get
		{
			return 2147483648;
		}
	}
	
	/// <summary>
	/// A path to a file that does not exist, including null, is stored as "". A path with '~' or
	/// without ':' is resolved to its long form, which is also "" if any step cannot be matched,
	/// and any other path is kept as given.
	/// </summary>
	public string ImputFilePath
	{
		set
		{
            if (File.Exists(value))
			{
				if (value.IndexOf('~') >= 0)
				{
					_ImputFilePath = DOSPathToWPath(value);
				}
				else
				{
					if (value.IndexOf(":") < 0)
					{
						_ImputFilePath = DOSPathToWPath(value);
					}
					else
					{
						_ImputFilePath = value;
					}
				}
			}
			else
			{
				_ImputFilePath = "";
			}
		}
		get
		{
			return _ImputFilePath;
		}
	}
	
	public string ImputFileName
	{
		get
		{
			try
			{
				if (_ImputFilePath != "")
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(_ImputFilePath);
					return fi.Name;
				}
				else
				{
					return "";
				}
			}
			catch (Exception ex)
			{
				log.Error("", ex);
				return "";
			}
		}
	}
	
	/// <summary>
	/// -1 marks "no path" or a failed read, such as a file deleted after it was set, so it is not
	/// confused with a 0-byte file.
	/// </summary>
	public long ImputFileSize
	{
		get
		{
			try
			{
				if (_ImputFilePath != "")
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(_ImputFilePath);
					return fi.Length;
				}
				else
				{
					return -1;
				}
			}
			catch (Exception ex)
			{
				log.Error("", ex);
				return -1;
			}
		}
	}
	
	/// <summary>
	/// Lowercased with its leading dot, so "Doc.PDF" gives ".pdf".
	/// </summary>
	public string ImputFileExtension
	{
		get
		{
			try
			{
				if (_ImputFilePath != "")
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(_ImputFilePath);
					return fi.Extension.ToLower();
				}
				else
				{
					return "";
				}
			}
			catch (Exception ex)
			{
				log.Error("", ex);
				return "";
			}
		}
	}
	
	public string OutputFileExtension
	{
		get
		{
			try
			{
				if (_OutputFilePath != "")
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(_OutputFilePath);
					return fi.Extension.ToLower();
				}
				else
				{
					return "";
				}
			}
			catch (Exception ex)
			{
				log.Error("", ex);
				return "";
			}
		}
	}
	
	public string OutputFileName
	{
		get
		{
			try
			{
				if (_OutputFilePath != "")
				{
					System.IO.FileInfo fi = new System.IO.FileInfo(_OutputFilePath);
					return fi.Name;
				}
				else
				{
					return "";
				}
			}
			catch (Exception ex)
			{
				log.Error("", ex);
				return "";
			}
		}
	}
	
	/// <summary>
	/// Unlike the input setter there is no existence check, since the output file may not exist
	/// yet. A null value throws at IndexOf.
	/// </summary>
	public string OutputFilePath
	{
		set
		{
			if (value.IndexOf('~') >= 0)
			{
				_OutputFilePath = DOSPathToWPath(value, true);
			}
			else
			{
				if (value.IndexOf(":") < 0)
				{
					_OutputFilePath = DOSPathToWPath(value, true);
				}
				else
				{
					_OutputFilePath = value;
				}
			}
		}
		get
		{
			return _OutputFilePath;
		}
	}
	
	public string DocumentName
	{
		get
		{
			return _DocumentName;
		}
		set
		{
			_DocumentName = value;
		}
	}
	
	public string SettingsFilePath
	{
		get
		{
			return _SettingsFilePath;
		}
		set
		{
			_SettingsFilePath = value;
		}
	}
	
	private string DOSPathToWPath(string Path)
	{
		
		return DOSPathToWPath(Path, false);
	}
	
	/// <summary>
	/// Resolves each path component by asking its parent folder for exactly one entry of that name.
	/// On Windows this search also matches the short form, so the entry found carries the long
	/// name. Returns "" when the path or folder does not exist or a component cannot be matched.
	/// </summary>
	private string DOSPathToWPath(string Path, bool OutputFile)
	{
		
		bool IsGood = true;
		if (OutputFile == false)
		{
            if (File.Exists(Path))
			{
				System.IO.FileInfo fi = new System.IO.FileInfo(Path);
				System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(System.IO.Path.GetPathRoot(fi.FullName));
				// For "C:\PROGRA~1\App\a.pdf" this gives ["C:","PROGRA~1","App","a.pdf"]. The loop
				// covers J = 1 to 2, skipping the drive, which the root DirectoryInfo already is,
				// and the file name, which is matched after the loop.
				string[] cArr = fi.FullName.Split('\\', System.IO.Path.DirectorySeparatorChar);
				for (int J = 1; J <= cArr.Length - 1 - 1; J++)
				{
					if (di.GetDirectories(cArr[J]).Length == 1)
					{
						di = di.GetDirectories(cArr[J])[0];
					}
					else
					{
						IsGood = false;
						break;
					}
				}
				// The single & evaluates both sides, so GetFiles runs even when the folder walk
				// failed, but the result is still "".
				if (di.GetFiles(cArr[cArr.Length - 1]).Length == 1 & IsGood)
				{
					fi = di.GetFiles(cArr[cArr.Length - 1])[0];
				}
				else
				{
					IsGood = false;
				}
				if (IsGood)
				{
					return fi.FullName;
				}
				else
				{
					return "";
				}
			}
			else
			{
				return "";
			}
		}
		else
		{
            // Only the folder is checked and walked, since the output file need not exist yet. The
            // folder is the path without its file name, its last separator kept.
            if (Directory.Exists(Path.Substring(0, Path.Length - System.IO.Path.GetFileName(Path).Length)))
			{
				System.IO.DirectoryInfo di = new System.IO.DirectoryInfo(Path.Substring(0, Path.Length - System.IO.Path.GetFileName(Path).Length));
				System.IO.DirectoryInfo temp_di = new System.IO.DirectoryInfo(System.IO.Path.GetPathRoot(di.FullName));
				string[] cArr = di.FullName.Split('\\', System.IO.Path.DirectorySeparatorChar);
				for (int J = 1; J <= cArr.Length - 1 - 1; J++)
				{
					if (temp_di.GetDirectories(cArr[J]).Length == 1)
					{
						temp_di = temp_di.GetDirectories(cArr[J])[0];
					}
					else
					{
						IsGood = false;
						break;
					}
				}
				if (IsGood)
				{
					// The resolved folder is joined with the file name exactly as the caller gave
					// it, since that file need not exist.
					return temp_di.FullName + "\\" + System.IO.Path.GetFileName(Path);
				}
				else
				{
					return "";
				}
			}
			else
			{
				return "";
			}
		}
	}
	
	/// <summary>
	/// Prefers the email in the subject name. Otherwise it reads the Subject Alternative Name list,
	/// taking the entry at index 1 when there are several and index 0 when there is one. Any
	/// exception, such as a missing extension, is logged and gives "".
	/// </summary>
	public string GetSubjectEmailAddress(SBX509.TElX509Certificate Certificate)
	{
		
		try
		{
			if (Certificate.SubjectName.EMailAddress.Equals(""))
			{
				if (Certificate.Extensions.SubjectAlternativeName.Content.Count > 1)
				{
					return Certificate.Extensions.SubjectAlternativeName.Content.get_Names(1).RFC822Name;
				}
				else if (Certificate.Extensions.SubjectAlternativeName.Content.Count == 1)
				{
					return Certificate.Extensions.SubjectAlternativeName.Content.get_Names(0).RFC822Name;
				}
				else
				{
					return "";
				}
			}
			else
			{
				return Certificate.SubjectName.EMailAddress;
			}
		}
		catch (Exception ex)
		{
			log.Error(ex);
			return "";
		}
	}
	
	/// <summary>
	/// Returns false unless Licensed is set. It first looks for an exact email match, ignoring
	/// case, and then for a domain match. A null Email throws inside the try and also gives false.
	/// </summary>
	public bool ValidatePerson(string Name, string Email)
	{
		
		bool Valid = false;
		try
		{
			if (Licensed)
			{
				if (DSLicense.Tables.Contains("PERSOANA"))
				{
					for (int i = 0; i < DSLicense.Tables["PERSOANA"].Rows.Count; i++)
					{
						if (DSLicense.Tables["PERSOANA"].Rows[i]["EMAIL"].ToString().ToLower() == Email.ToLower())
						{
							Valid = true;
							break;
						}
					}
				}
				if (DSLicense.Tables.Contains("ORGANIZATIE") & (Valid == false))
				{
					for (int i = 0; i < DSLicense.Tables["ORGANIZATIE"].Rows.Count; i++)
					{
						// The text after '@' must equal DOMENIU or contain "." + DOMENIU past its
						// first character, so "mail.example.com" matches "example.com" at index 4.
						// Without an '@', IndexOf gives -1 and the whole email is compared.
						if (Email.Substring(Email.IndexOf('@') + 1).ToLower() == DSLicense.Tables["ORGANIZATIE"].Rows[i]["DOMENIU"].ToString().ToLower())
						{
							Valid = true;
							break;
						}
						else if (Email.Substring(Email.IndexOf('@') + 1).ToLower().IndexOf("." + DSLicense.Tables["ORGANIZATIE"].Rows[i]["DOMENIU"].ToString().ToLower()) > 0)
						{
							Valid = true;
							break;
						}
					}
				}
			}
			else
			{
				Valid = false;
			}
			return Valid;
		}
		catch (Exception ex)
		{
			log.Error(ex);
			return false;
		}
	}
}

}
