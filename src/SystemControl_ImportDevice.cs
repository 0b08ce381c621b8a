/*
 * Imports devices from an extracted Hardware.ini into the system. Each numbered DEVICE section is
 * matched against the existing devices by part of its OID. A match is updated in place, or deleted
 * and recreated when its model changes to or from ONVIF; a section with no match is created.
 * UpdateImportedDeviceEx applies a matched section and walks its numbered CAMERA, VIDEO, ALARM_IN
 * and ALARM_OUT sections, writing each unit to the database before the object list. Existing
 * devices that no imported section matched are then deleted, progress is reported, and the active
 * camera count is recomputed under lockSysMan.
 */
using CommonLib;
using CommonLib.Control;
using CommonLib.Units;
using System;
using System.Collections.Generic;
namespace DllMstrSysMan
{
    internal partial class SystemControl  
    {
		#region Import Device
		/// <summary>
		/// Returns FAIL at the first failed create, update or delete, and every change made before
		/// that point stays in place. maxCamera is used as a divisor for progress, so a value of
		/// zero throws. Progress is reported through reqObj, scaled to maxProcess.
		/// </summary>
		private RET_TYPE ImportDeviceEx(string strExtractPath, int maxCamera, RequestObj reqObj, int maxProcess)
		{
			IniFile iniFile = new IniFile(strExtractPath + "\\Hardware.ini");

			string section = "";

			// This snapshot is taken before any import, so devices created during this run are
			// never in it and the cleanup pass below cannot delete them.
			List<Unit> pDeviceList = new List<Unit>();  // 기존 장치들 리스트
			GetUnitListFromObjlist(ref pDeviceList, UNIT_TYPE.DEVICE);
			GetUnitListFromObjlist(ref pDeviceList, UNIT_TYPE.VIDEO);
			GetUnitListFromObjlist(ref pDeviceList, UNIT_TYPE.ALARM_IN);
			GetUnitListFromObjlist(ref pDeviceList, UNIT_TYPE.ALARM_OUT);

			// Holds the OID string of every section that passed both checks. The cleanup pass
			// keeps only the existing devices that match one of these.
			List<string> importedDeviceOIDList = new List<string>();    // Import한 Device들의 리스트

			int DeviceCount = 0;
			// One flag per quarter of progress, so each of the four intermediate reports is sent
			// at most once.
			List<bool> stepReported = new List<bool>()
			{
				false,false,false,false
			};
			// Sections are read as DEVICE 1, DEVICE 2 and so on, and the loop stops at the first
			// number whose Name key is missing. A gap in the numbering therefore ends the import
			// early.
			while (true)
			{
				DeviceCount++;
				section = string.Format("DEVICE {0}", DeviceCount);
				string strValue = iniFile.IniReadValue(section, "Name");
				// The code treats the string "fail" as the INI reader's result for a missing key,
				// here and throughout this file.
				if (strValue == "fail")
				{
					// no more device
					break;
				}

				// Check OID
				strValue = iniFile.IniReadValue(section, "OID");
				// A missing OID, or one made entirely of zeros, is logged and its device number
				// skipped. Its OID is not added to importedDeviceOIDList.
				if (strValue == ("fail") || strValue == "00000000000000000000")
				{
					NVRUtil.OutputDebugString(1, this, $"ImportDeviceEx() IMPORT Error - [Device {DeviceCount}]'s OID = {strValue}");
					continue;
				}

				// Camera Check
				string sectionCam = string.Format("CAMERA {0}_{1}", DeviceCount, 1);
				string strValueCam = iniFile.IniReadValue(sectionCam, "Name");
				// A device with no CAMERA n_1 section is skipped the same way. Any existing device
				// with the same OID is then deleted by the cleanup pass.
				if (strValueCam == "fail")
				{
					NVRUtil.OutputDebugString(1, this, $"ImportDeviceEx() IMPORT Error - [Device {DeviceCount}] have no [Camera] item");
					continue;
				}


				// Check "기존 장치에 일치하는(없다면 false) Device 존재" && "기존 장치에 일치하는 Device가 있으나 devicemodel명이 다를 경우"
				bool isFoundInPresentDeviceList = false;
				bool isModelChanged = false;
				Unit unitToUpdate = null;

				// The OID is recorded before matching, so the cleanup pass keeps a device that is
				// updated here as well as one that is recreated.
				importedDeviceOIDList.Add(strValue); // Import한 Device들의 리스트 OID List 추가
                foreach (Unit pUnit in pDeviceList)
				{
					Device unit = pUnit as Device;
					if (unit == null) { continue; }

					string strUnitOID = "";
					NVRUtil.ConvertbyteOIDTostrOID(ref strUnitOID, unit.m_byteOID);


                    // Only characters 2 to 13 of the OID strings are compared, so both strings
                    // must be at least 14 characters long or Substring throws. For example, two
                    // OIDs that differ only in their first two characters count as the same
                    // device.
                    string importedOIDPart = strValue.Substring(2, 12);
                    string presentOIDPart = strUnitOID.Substring(2, 12);

                    if (importedOIDPart == presentOIDPart)
					{
						string newModelName = iniFile.IniReadValue(section, "ModelName");
                        // A differing model name counts as a model change only when one side is
                        // "ONVIF". Any other rename falls through to a plain in-place update.
                        if (newModelName != unit.m_strModelName)
						{
							if (newModelName == "ONVIF" || unit.m_strModelName == "ONVIF")
							{
								isFoundInPresentDeviceList = true;
								isModelChanged = true;
								unitToUpdate = unit;
								break;
							}
						}

						isFoundInPresentDeviceList = true;
						isModelChanged = false;
						unitToUpdate = unit;
						break;
					}
				}

				if (isFoundInPresentDeviceList && !isModelChanged)
				{
					if (UpdateImportedDeviceEx(DeviceCount, iniFile, section, (Device)unitToUpdate) != RET_TYPE.SUCCESS)
					{
						return RET_TYPE.FAIL;
					}
				}
				else if (isFoundInPresentDeviceList && isModelChanged)
				{
					if (unitToUpdate != null)
					{
						// The device family is removed from the database first, then from the
						// object list, before a fresh device is created from the section.
						if (DeleteDeviceFamilyFromDB(unitToUpdate) != RET_TYPE.SUCCESS)
						{
							return RET_TYPE.FAIL;
						}
						if(DeleteDeviceFamilyFromObjlist(unitToUpdate) != RET_TYPE.SUCCESS)
						{
							return RET_TYPE.FAIL;
						}
						OutputDebugString(5, null, string.Format("@@@@@ ImportDeviceEx - Delete device family  name[{0}] UID[{1}]", unitToUpdate.m_strName, unitToUpdate.m_nUID));
					}

					if (CreateImportedDeviceEx(DeviceCount, iniFile, section) != RET_TYPE.SUCCESS)
					{
						return RET_TYPE.FAIL;
					}
				}
				else
				{
					if (CreateImportedDeviceEx(DeviceCount, iniFile, section) != RET_TYPE.SUCCESS)
					{
						return RET_TYPE.FAIL;
					}
				}

                // Integer division maps the device number onto quarters. With maxCamera 16,
                // devices 1 to 3 give step 0 and 4 to 7 give step 1. Skipped sections still
                // advance DeviceCount.
                int nStep = DeviceCount * 4 / maxCamera;



                // Steps of 4 or more, reached once DeviceCount is at least maxCamera, are not
                // reported here. The final report after cleanup covers them.
                if (nStep < stepReported.Count)
                {
                    if (!stepReported[nStep])
                    {
                        stepReported[nStep] = true;

                        // Each step is reported as a fifth of maxProcess, leaving the last fifth
                        // for completion. With maxProcess 100, step 1 reports 40.
                        int nProgress = (nStep + 1) * maxProcess / 5;

                        ResponseImport(reqObj, nProgress);
                    }
                }
                


            }
            bool isFound = false;

            // Walks the snapshot backwards and considers only Device entries. Videos and alarms in
            // the list are left for DeleteDeviceFamily to handle through their owning device.
            for (int i = pDeviceList.Count - 1; i >= 0; i--)
            {
                Device device = pDeviceList[i] as Device;
                if (device != null)
                {
                    string strDeviceOID = "";
                    NVRUtil.ConvertbyteOIDTostrOID(ref strDeviceOID, device.m_byteOID);
                    foreach (string deviceOID in importedDeviceOIDList)
                    {
                        string importedOIDPart = deviceOID.Substring(2, 12);
                        string presentOIDPart = strDeviceOID.Substring(2, 12);

                        // Uses the same 12-character OID comparison as the matching loop. A device
                        // that was deleted and recreated above still matches here, so it is not
                        // deleted a second time.
                        if (importedOIDPart == presentOIDPart)
                        {
                            isFound = true;
                            break;
                        }
                    }
                    if (isFound)
                    {
                        // isFound is shared across iterations, so it must be reset before the next
                        // device is checked.
                        isFound = false;
                        continue;
                    }

                    if (DeleteDeviceFamilyFromDB(pDeviceList[i]) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }
                    if (DeleteDeviceFamilyFromObjlist(pDeviceList[i]) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }
                }
            }

            ResponseImport(reqObj, maxProcess);

            // Recomputing the active camera count takes lockSysMan. The imports and deletes above
            // run without it.
            lock (lockSysMan)
            {
                UpdateActivateCameraCount();
            }

            return RET_TYPE.SUCCESS;
		}

		/// <summary>
		/// Applies one DEVICE section onto objDevice, the existing device whose OID matched it in
		/// ImportDeviceEx, then updates its cameras, videos, alarm inputs and alarm outputs. The
		/// first failed store aborts with FAIL, and earlier writes stay in place.
		/// </summary>
		private RET_TYPE UpdateImportedDeviceEx(int DeviceCount, IniFile iniFile, string section, Device objDevice, int max_cam = 65536)
		{
            string section1 = section;
            Device device = new Device();
            string strValue = iniFile.IniReadValue(section1, "OID");
            NVRUtil.ConvertstrOIDTbyteOID(ref device.m_byteOID, strValue);

            // Every field set below is written onto the object returned by objDevice.Copy().
            // Fields that are not read from the section keep that object's values, including its
            // OID.
            device = objDevice.Copy();

            device.m_strName = iniFile.IniReadValue(section1, "Name");
            device.m_strDescription = iniFile.IniReadValue(section1, "Description");
            device.m_strVersion = iniFile.IniReadValue(section1, "Version");

            // AddressType, DevicePort, HTTPPort and Enc are required. If one is missing,
            // Convert.ToInt32 receives "fail" and throws a FormatException.
            device.m_nAddressType = Convert.ToInt32(iniFile.IniReadValue(section1, "AddressType"));
            device.m_strAddress = iniFile.IniReadValue(section1, "Address");
            device.m_nDevicePort = Convert.ToInt32(iniFile.IniReadValue(section1, "DevicePort"));
            device.m_nHttpPort = Convert.ToInt32(iniFile.IniReadValue(section1, "HTTPPort"));
            device.m_strUserID = iniFile.IniReadValue(section1, "UserID");
            device.m_strPassword = ReadStoredPassword(iniFile, section1);
            device.m_nEnc = Convert.ToInt32(iniFile.IniReadValue(section1, "Enc"));

            string strDDNSID = iniFile.IniReadValue(section1, "DDNSID");
            if (strDDNSID != "fail")
            {
                device.m_strDDNSID = strDDNSID;
            }
            else
            {
                device.m_strDDNSID = "";
            }

            // With a DisplayName, the model name is taken from the section. Without one, the
            // display name takes the existing model name, and that model name is replaced by a
            // fixed default when FindModelFromRegistry does not recognise it.
            string strDisplayName = iniFile.IniReadValue(section1, "DisplayName");
            if (strDisplayName != "fail")
            {
                device.m_strDisplayName = strDisplayName;
                device.m_strModelName = iniFile.IniReadValue(section1, "ModelName");
            }
            else
            {
                device.m_strDisplayName = device.m_strModelName;
                if (FindModelFromRegistry(device.m_strModelName) == false)
                {
                    device.m_strModelName = "Quavilor Network Camera/Encoder";
                }
            }

            string strProtocolType = iniFile.IniReadValue(section1, "ProtocolType");
            if (strProtocolType != "fail")
            {
                device.m_nProtocolType = Convert.ToInt32(strProtocolType);
            }
            else
            {
                device.m_nProtocolType = 0;
            }

            string strRemoteName = iniFile.IniReadValue(section1, "RemoteName");
            if (strRemoteName != "fail")
            {
                device.m_strRemoteName = strRemoteName;
            }
            else
            {
                device.m_strRemoteName = device.m_strName;
            }

            string strDevProtocolType = iniFile.IniReadValue(section1, "DeviceProtocolType");
            if (strDevProtocolType != "fail")
            {
                // A changed protocol type is only logged here; the new value is applied on the
                // next line either way.
                if(device.m_nDeviceProtocolType != Convert.ToUInt32(strDevProtocolType))
                {
                    NVRUtil.OutputDebugString(DEBUG_LEVEL.INFO, this, $"UpdateImportedDeviceEx() - DeviceProtocolType Change Request Found! Device[{device.m_strName}] orgDeviceProtocolType[{device.m_nDeviceProtocolType}] reqDeviceProtocolType[{Convert.ToUInt32(strDevProtocolType)}])");
                }
                device.m_nDeviceProtocolType = Convert.ToUInt32(strDevProtocolType);
            }
            else
            {
                NVRUtil.OutputDebugString(DEBUG_LEVEL.INFO, this, $"UpdateImportedDeviceEx() - DeviceProtocolType not Found! Device[{device.m_strName}] set DeviceProtocolType = SVNP", DEVICE_PROTOCOL_TYPE.DPT_SVNP);
                // A section without DeviceProtocolType falls back to SVNP.
                device.m_nDeviceProtocolType = (uint)DEVICE_PROTOCOL_TYPE.DPT_SVNP;
            }

            string strIpAddress = iniFile.IniReadValue(section1, "IpAddress");
            if (strIpAddress != "fail")
            {
                device.m_strIPAddress = strIpAddress;
            }
            else
            {
                device.m_strIPAddress = "";
            }

            // The device is written to the database first and then to the object list. Either
            // failure aborts before any camera is touched.
            if (UpdateUnitToDB(device) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            if (UpdateUnitToObjlist(device) != RET_TYPE.SUCCESS)
            {
                return RET_TYPE.FAIL;
            }
            section1 = section;

            // cameras to update
            int CameraCount = 0;
            // Reads CAMERA d_1, d_2 and so on until a Name key is missing. A camera is reused by
            // its OID when the object list has it, and is otherwise built new.
            while (true)
            {
                CameraCount++;
                section = string.Format("CAMERA {0}_{1}", DeviceCount, CameraCount);

                section1 = section;
                string strCameraName = iniFile.IniReadValue(section1, "Name");
                if (strCameraName == "fail")
                {
                    // no more cameras
                    break;

                }
                Camera camera = new Camera();

                section1 = section;
                strValue = iniFile.IniReadValue(section1, "OID");
                NVRUtil.ConvertstrOIDTbyteOID(ref camera.m_byteOID, strValue);

                Camera objCamera = GetCameraFromObjlist(camera.m_byteOID);
                if (objCamera != null)
                {
                    camera = objCamera.Copy();
                }

                camera.m_strName = strCameraName;
                camera.m_strDescription = iniFile.IniReadValue(section1, "Description");

                // Video, audio and covert settings are fixed on import rather than read from the
                // section.
                camera.m_bVideoOn = 1;
                camera.m_bAudioOn = 1;
                camera.m_bCovert = 0;

                string strAudioRecOn = iniFile.IniReadValue(section1, "AudioRecOn");
                if (strAudioRecOn != "fail")
                {
                    camera.m_bAudioRecOn = Convert.ToInt32(strAudioRecOn);
                }
                else
                {
                    camera.m_bAudioRecOn = 1;
                }

                camera.m_nVideoSourceCount = Convert.ToInt32(iniFile.IniReadValue(section1, "VideoSourceCount"));
                camera.m_LiveVideoSource = (VIDEO_SOURCE)Convert.ToInt32(iniFile.IniReadValue(section1, "LiveVideoSource"));

                // LiveVideoSource2
                string strLiveVideoSource2 = iniFile.IniReadValue(section1, "LiveVideoSource2");
                // An empty or missing LiveVideoSource2 reuses LiveVideoSource. MobileVideoSource
                // below falls back the same way.
                if (strLiveVideoSource2 != "fail" && strLiveVideoSource2 != "")
                {
                    camera.m_LiveVideoSource2 = (VIDEO_SOURCE)Convert.ToInt32(strLiveVideoSource2);
                }
                else
                {
                    camera.m_LiveVideoSource2 = camera.m_LiveVideoSource;
                }

                camera.m_RecordVideoSource = (VIDEO_SOURCE)Convert.ToInt32(iniFile.IniReadValue(section1, "RecordVideoSource"));

                string strMobileVideoSource = iniFile.IniReadValue(section1, "MobileVideoSource");
                if (strMobileVideoSource != "fail" && strMobileVideoSource != "")
                {
                    camera.m_MobileVideoSource = (VIDEO_SOURCE)Convert.ToInt32(strMobileVideoSource);
                }
                else
                {
                    camera.m_MobileVideoSource = camera.m_LiveVideoSource;
                }

                // The source OIDs are kept as strings and matched against each video's OID in the
                // loop below to resolve the camera's source UIDs.
                string strLiveVideoSourceOID = iniFile.IniReadValue(section1, "LiveVideoSourceOID");
                string strLiveVideoSource2OID = iniFile.IniReadValue(section1, "LiveVideoSource2OID");
                if (strLiveVideoSource2OID == "fail" || strLiveVideoSource2OID == "")
                {
                    strLiveVideoSource2OID = strLiveVideoSourceOID;
                }

                string strRecordVideoSourceOID = iniFile.IniReadValue(section1, "RecordVideoSourceOID");
                string strRecordVideoSource2OID = iniFile.IniReadValue(section1, "RecordVideoSource2OID");
                if (strRecordVideoSource2OID == "fail" || strRecordVideoSource2OID == "")
                {
                    strRecordVideoSource2OID = "";

                }

                string strMobileVideoSourceOID = iniFile.IniReadValue(section1, "MobileVideoSourceOID");
                if (strMobileVideoSourceOID == "fail" || strMobileVideoSourceOID == "")
                {
                    strMobileVideoSourceOID = strLiveVideoSourceOID;
                }

                int nActivationIndex = Convert.ToInt32(iniFile.IniReadValue(section1, "ActivationIndex"));

                strValue = iniFile.IniReadValue(section1, "RemoteOID");
                if (strValue != "fail")
                {
                    NVRUtil.ConvertstrOIDTbyteOID(ref camera.m_byteRemoteOID, strValue);
                }

                strRemoteName = iniFile.IniReadValue(section1, "RemoteName");
                if (strRemoteName != "fail")
                {
                    camera.m_strRemoteName = strRemoteName;
                }
                else
                {
                    camera.m_strRemoteName = camera.m_strName;
                }

                string strRemoteModel = iniFile.IniReadValue(section1, "RemoteModel");
                if (strRemoteModel != "fail")
                {
                    camera.m_strRemoteModel = strRemoteModel;
                }
                else
                {
                    camera.m_strRemoteModel = "";
                }

                string AutoRecoveryBackupOn = iniFile.IniReadValue(section1, "AutoRecoveryBackupOn");
                if (AutoRecoveryBackupOn != "fail")
                {
                    camera.m_bAutoRecoveryBackupOn = Convert.ToInt32(AutoRecoveryBackupOn);
                }
                else
                {
                    camera.m_bAutoRecoveryBackupOn = 0;
                }

                string strRecEncryptOn = iniFile.IniReadValue(section1, "RecEncryptOn");
                if (strRecEncryptOn != "fail")
                {
                    camera.m_bRecEncryptOn = Convert.ToInt32(strRecEncryptOn);
                }
                else
                {
                    camera.m_bRecEncryptOn = 0;
                }


                // A camera whose ActivationIndex exceeds max_cam, 65536 unless the caller passes
                // another value, is stored deactivated, with its index, schedule and disks
                // cleared.
                if (nActivationIndex > max_cam)
                {
                    camera.m_bActivated = 0;
                    camera.m_nActivationIndex = 0;
                    camera.m_Record.m_nScheduleUID = 0;
                    camera.m_Record.m_RecDisk = DRIVE_INDEX.UNKNOWN;
                    camera.m_Record.m_nRemovedScheduleUID = 0;
                    camera.m_Record.m_RemovedRecDisk = DRIVE_INDEX.UNKNOWN;
                    camera.m_Archive.m_ArchiveDisk = DRIVE_INDEX.UNKNOWN;

                }
                else
                {
                    camera.m_bActivated = Convert.ToInt32(iniFile.IniReadValue(section1, "IsActivated"));
                    camera.m_nActivationIndex = nActivationIndex;
                }

                // The camera is stored once here, before its videos, and again after them so that
                // the resolved source UIDs are saved.
                if (UpdateUnitToDB(camera) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (UpdateUnitToObjlist(camera) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                section1 = section;

                int VideoCount = 0;
                // Reads VIDEO d_c_1, d_c_2 and so on. Only the OID is read from each section; any
                // other fields come from the existing video when found.
                while (true)
                {
                    VideoCount++;
                    section = string.Format("VIDEO {0}_{1}_{2}", DeviceCount, CameraCount, VideoCount);

                    section1 = section;
                    string strVideoName = iniFile.IniReadValue(section1, "Name");
                    if (strVideoName == "fail")
                    {
                        // no more videos
                        break;
                    }

                    CommonLib.Units.Video video = new CommonLib.Units.Video();

                    section1 = section;
                    strValue = iniFile.IniReadValue(section1, "OID");
                    NVRUtil.ConvertstrOIDTbyteOID(ref video.m_byteOID, strValue);

                    CommonLib.Units.Video objVideo = GetVideoFromObjlist(video.m_byteOID);
                    if (objVideo != null)
                    {
                        video = objVideo.Copy();
                    }

                    if (UpdateUnitToDB(video) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }
                    if (UpdateUnitToObjlist(video) != RET_TYPE.SUCCESS)
                    {
                        return RET_TYPE.FAIL;
                    }

                    // Here the comparison uses the whole OID string, unlike the 12-character
                    // device match. One video can fill several source slots.
                    if (strLiveVideoSourceOID == strValue)
                    {
                        camera.m_nLiveVideoSourceUID = video.m_nUID;
                    }

                    if (strLiveVideoSource2OID == strValue)
                    {
                        camera.m_nLiveVideoSource2UID = video.m_nUID;
                    }

                    if (strRecordVideoSourceOID == strValue)
                    {
                        camera.m_nRecordVideoSourceUID = video.m_nUID;
                    }
                    if (strRecordVideoSource2OID == strValue)
                    {
                        camera.m_nRecordVideoSource2UID = video.m_nUID;
                    }

                    if (strMobileVideoSourceOID == strValue)
                    {
                        camera.m_nMobileVideoSourceUID = video.m_nUID;
                    }
                }

                section1 = section;

                if (UpdateUnitToDB(camera) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (UpdateUnitToObjlist(camera) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }

            // alarm ins to update
            int AlarmInCount = 0;
            // Reads ALARM_IN d_1, d_2 and so on. Only the OID is applied from the section, so an
            // existing alarm input is rewritten with its current values.
            while (true)
            {
                AlarmInCount++;
                section = string.Format("ALARM_IN {0}_{1}", DeviceCount, AlarmInCount);

                section1 = section;
                string strAlarmInName = iniFile.IniReadValue(section1, "Name");
                if (strAlarmInName == "fail")
                {
                    // no more alarm ins
                    break;
                }
                AlarmIn alarmIn = new AlarmIn();

                section1 = section;
                strValue = iniFile.IniReadValue(section1, "OID");
                NVRUtil.ConvertstrOIDTbyteOID(ref alarmIn.m_byteOID, strValue);

                AlarmIn objAlarmIn = GetAlarmInFromObjlist(alarmIn.m_byteOID);
                if (objAlarmIn != null)
                {
                    alarmIn = objAlarmIn.Copy();
                }

                if (UpdateUnitToDB(alarmIn) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (UpdateUnitToObjlist(alarmIn) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }

            // alarm outs to update
            int AlarmOutCount = 0;
            // Reads ALARM_OUT d_1, d_2 and so on. Activation state and index are required here and
            // throw if missing.
            while (true)
            {
                AlarmOutCount++;
                section = string.Format("ALARM_OUT {0}_{1}", DeviceCount, AlarmOutCount);

                section1 = section;
                string strAlarmOutName = iniFile.IniReadValue(section1, "Name");
                if (strAlarmOutName == "fail")
                {
                    // no more alarm outs
                    break;
                }
                AlarmOut alarmOut = new AlarmOut();

                section1 = section;
                strValue = iniFile.IniReadValue(section1, "OID");
                NVRUtil.ConvertstrOIDTbyteOID(ref alarmOut.m_byteOID, strValue);


                AlarmOut objAlarmOut = GetAlarmOutFromObjlist(alarmOut.m_byteOID);
                if (objAlarmOut != null)
                {
                    alarmOut = objAlarmOut.Copy();
                }
                alarmOut.m_bActivated = Convert.ToInt32(iniFile.IniReadValue(section1, "IsActivated"));
                alarmOut.m_nActivationIndex = Convert.ToInt32(iniFile.IniReadValue(section1, "ActivationIndex"));

                if (UpdateUnitToDB(alarmOut) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
                if (UpdateUnitToObjlist(alarmOut) != RET_TYPE.SUCCESS)
                {
                    return RET_TYPE.FAIL;
                }
            }
            // Reaching this point means every unit of the device was written to both the database
            // and the object list.
            return RET_TYPE.SUCCESS;
        }
		#endregion
	}
}
