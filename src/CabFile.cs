/*
 * Packs a file list into an encrypted cab and unpacks one, each staged through a fixed temporary
 * cab under the program's config export or import folder. Both methods apply the shared key and
 * turn any exception into a logged false result.
 */
namespace DllMstrSysMan
{
	using CabLib;
	using CommonLib.Control;
	using MSLib.MSInfo;
	using System;
	using System.Collections;
	using System.IO;

	internal class CabFile
	{
		// Fields
		private int s32_SplitSize = 0x7fffffff;
		private bool b_UtcTime = true;
		/// <summary>
		/// One key serves both encryption and decryption, so extraction needs the key the cab was
		/// made with.
		/// </summary>
		private string s_EncryptionKey = "<CAB_ENCRYPTION_KEY>";

		// Methods
		public CabFile()
		{
		}

		public bool CompressToCab(string cabFullPath, ArrayList fileList)
		{
			Compress compressLib = new Compress();

			compressLib.SetEncryptionKey(s_EncryptionKey);
			try
			{
				string path = MSInfoManager.Path + @"config\export\";
				if (File.Exists(path + @"\~temp_export.cab"))
				{
					File.Delete(path + @"\~temp_export.cab");
				}
				compressLib.CompressFileList(fileList, path + @"\~temp_export.cab", b_UtcTime, s32_SplitSize);
				// File.Move does not overwrite, so an existing target is deleted first.
				if (File.Exists(cabFullPath))
				{
					File.Delete(cabFullPath);
				}
				File.Move(path + @"\~temp_export.cab", cabFullPath);
				File.Delete(path + @"\~temp_export.cab");
			}
			catch (Exception exp)
			{
				NVRUtil.OutputDebugString(2, this, string.Format("### CompressToCab [{0}] ###\n", exp.Message));
				// Any failure, such as a missing source file or a full disk, is reported as false.
				return false;
			}
			return true;
		}

		public bool ExtractFromCab(string cabFullPath, string extractPath)
		{
			Extract extractLib = new Extract();

			extractLib.SetDecryptionKey(s_EncryptionKey);
			try
			{
				string path = MSInfoManager.Path + @"config\import\";
				if (File.Exists(path + @"\~temp_import.cab"))
				{
					File.Delete(path + @"\~temp_import.cab");
				}
				// File.Copy without overwrite throws on an existing target, hence the earlier
				// delete; the caller's cab itself stays untouched.
				File.Copy(cabFullPath, path + @"\~temp_import.cab");
				extractLib.ExtractFile(path + @"\~temp_import.cab", extractPath);
				File.Delete(path + @"\~temp_import.cab");
			}
			catch (Exception exp)
			{
				NVRUtil.OutputDebugString(2, this, string.Format("### ExtractFromCab [{0}] ###\n", exp.Message));
				return false;
			}
			return true;
		}
	}
}
