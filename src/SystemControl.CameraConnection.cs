/*
 * Keeps the system manager's unit object list and its remote peers in step when devices connect or
 * disconnect. When a video unit comes back enabled, SetCameraVideoSource moves each camera source
 * slot that pointed at it to a sibling video found by OID, saves the camera and sends
 * profile-change events. On connect, the RequestVideoInfo methods ask the remote side for the
 * settings of each enabled video. UpdateDeviceObjlistWithEvent merges an event's device and child
 * units into the object list, and UpdateCameraWithConnection carries camera settings across. The
 * remaining methods build disconnect requests and mark units disabled, and the merge edits the
 * object list under lockObjList.
 */
using System;
using System.Collections.Generic;

using CommonLib;
using CommonLib.Units;
using CommonLib.Control;

namespace DllMstrSysMan
{
	/// <summary>
	/// 시스템 관리자 쓰레드
	/// </summary>
	internal partial class SystemControl
	{
		#region others Function
		/// <summary>
		///  Camera의 Video Source를 설정한다.
		/// </summary>
		/// <param name="reqVideo"></param>
		private void SetCameraVideoSource(Video reqVideo, Video orgVideo, List<BaseObj> unitList)
		{
			// The D_SELECTED bit is cleared first so that a selected video still compares equal to
			// ENABLE. Any other status leaves every source on the camera unchanged.
			int videoStatus = reqVideo.m_nStatus & ~(int)UNIT_STATUS.D_SELECTED;

			// The camera is found through the original video's parent PID, not the requested
			// video's; with no camera there is nothing to retarget.
			Camera camera = GetUnitFromObjlist(orgVideo.m_nParentPID) as Camera;

			if (camera == null)
				return;

			// Only an ENABLE status, after the mask, triggers retargeting. Each of the five slots
			// below is tested on its own, so a video used by several slots moves all of them.
			if (videoStatus == (int)UNIT_STATUS.ENABLE)
			{
				// Set when any slot moved, so the camera is written to the database at most once,
				// at the end.
				bool bModCamera = false;
				// 해당 Camera에 Live Video로 등록된 Video Unit이 있는지 점검함
				List<Unit> videoList = new List<Unit>();
				// Collects every VIDEO unit of unitList. The slot loops search it for a video on
				// the same camera (matching OID byte 7) whose status is exactly NONE.
				GetUnitListFromList(ref videoList, UNIT_TYPE.VIDEO, unitList);
				// Connection을 처리가하여 Live Video가 Disable Status일 때 사용할 다른 Video가 있는지 확인 하여 video unit을 변경해준다

				if (camera.m_nLiveVideoSourceUID == reqVideo.m_nUID)
				{
					// The slot first falls back to the video whose OID carries the second-source
					// suffix; the UID is 0 when no such video is in the object list.
					camera.m_nLiveVideoSourceUID = GetSecondVideoUID(orgVideo.m_byteOID);
					camera.m_LiveVideoSource = VIDEO_SOURCE.SOURCE2;

					foreach (Unit unit in unitList)
					{
						// For each unit matching the new UID (or for every unit when that UID is
						// 0), an enabled match or a 0 UID lets the slot be replaced by the first
						// same-camera video with status NONE. The break leaves only the video
						// loop, so the outer loop keeps testing the remaining units against the
						// newly assigned UID.
						if (unit.m_nUID == camera.m_nLiveVideoSourceUID || camera.m_nLiveVideoSourceUID == 0)
						{
							// 0번 Channel이면 Anyway, 1번 Channel이라면 Enable 상태인 Video만
							if ((unit.m_nStatus & (int)UNIT_STATUS.ENABLE) == (int)UNIT_STATUS.ENABLE || camera.m_nLiveVideoSourceUID == 0)
							{
								foreach (Video video in videoList)
								{
									if (camera.m_byteOID[7] == video.m_byteOID[7])
									{
										if (video.m_nStatus == (int)UNIT_STATUS.NONE)
										{
											camera.m_nLiveVideoSourceUID = video.m_nUID;
											// The source index of the chosen video is derived from
											// its OID byte 8.
											camera.m_LiveVideoSource = GetVideoSourceIndex(video.m_byteOID[8]);
											break;
										}
									}
								}
							}
						}
					}
					bModCamera = true;
					// The last InsertLog argument tells the slots apart: 1 for live, 2 for second
					// live, 3 for record, 4 for mobile.
					InsertLog(LOG_TYPE.LOG_UNIT_MODIFY, camera, 1);

					CameraVideoProfileInfo info = (new CameraVideoProfileInfo());
					info.m_Camera = (camera);
					info.m_nVideoProfile = (NIW_VIDEO_PROFILE.LiveSecond);
					// A VIDEO_PROFILE_CHANGED event carrying the camera names the profile whose
					// source moved.
					SendObjectEvent(info, EVENT_TYPE.VIDEO_PROFILE_CHANGED, 0, SUB_EVENT_TYPE.DEFAULT_SUB_EVENT);
				}

				if (camera.m_nLiveVideoSource2UID == reqVideo.m_nUID)
				{
					// The second live slot falls back to the tenth-source video instead, then runs
					// the same NONE-status search.
					camera.m_nLiveVideoSource2UID = GetTenthVideoUID(orgVideo.m_byteOID);
					camera.m_LiveVideoSource2 = VIDEO_SOURCE.SOURCE10;

					foreach (Unit unit in unitList)
					{
						if (unit.m_nUID == camera.m_nLiveVideoSource2UID || camera.m_nLiveVideoSource2UID == 0)
						{
							// 1번 Channel이면 Anyway, 10번 Channel이라면 Enable 상태인 Video만
							if ((unit.m_nStatus & (int)UNIT_STATUS.ENABLE) == (int)UNIT_STATUS.ENABLE || camera.m_nLiveVideoSource2UID == 0)
							{
								foreach (Video video in videoList)
								{
									if (camera.m_byteOID[7] == video.m_byteOID[7])
									{
										if (video.m_nStatus == (int)UNIT_STATUS.NONE)
										{
											camera.m_nLiveVideoSource2UID = video.m_nUID;
											
											camera.m_LiveVideoSource2 = GetVideoSourceIndex(video.m_byteOID[8]);
											break;
										}
									}
								}
							}
						}
					}
					bModCamera = true;
					InsertLog(LOG_TYPE.LOG_UNIT_MODIFY, camera, 2);

					CameraVideoProfileInfo info = (new CameraVideoProfileInfo());
					info.m_Camera = (camera);
					info.m_nVideoProfile = (NIW_VIDEO_PROFILE.LiveTenth);
					SendObjectEvent(info, EVENT_TYPE.VIDEO_PROFILE_CHANGED, 0, SUB_EVENT_TYPE.DEFAULT_SUB_EVENT);
				}

				if (camera.m_nRecordVideoSourceUID == reqVideo.m_nUID)
				{
					// The record slot uses the same second-source fallback as the live slot.
					camera.m_nRecordVideoSourceUID = GetSecondVideoUID(orgVideo.m_byteOID);
					camera.m_RecordVideoSource = VIDEO_SOURCE.SOURCE2;

					foreach (Unit unit in unitList)
					{
						if (unit.m_nUID == camera.m_nRecordVideoSourceUID || camera.m_nRecordVideoSourceUID == 0)
						{
							// 0번 Channel이면 Anyway, 1번 Channel이라면 Enable 상태인 Video만
							if ((unit.m_nStatus & (int)UNIT_STATUS.ENABLE) == (int)UNIT_STATUS.ENABLE || camera.m_nRecordVideoSourceUID == 0)
							{
								foreach (Video video in videoList)
								{
									if (camera.m_byteOID[7] == video.m_byteOID[7])
									{
										if (video.m_nStatus == (int)UNIT_STATUS.NONE)
										{
											camera.m_nRecordVideoSourceUID = video.m_nUID;
											camera.m_RecordVideoSource = GetVideoSourceIndex(video.m_byteOID[8]);
											break;
										}
									}
								}
							}
						}
					}
					bModCamera = true;
					InsertLog(LOG_TYPE.LOG_UNIT_MODIFY, camera, 3);

					CameraVideoProfileInfo info = (new CameraVideoProfileInfo());
					info.m_Camera = (camera);
					info.m_nVideoProfile = (NIW_VIDEO_PROFILE.RecordSecond);
					SendObjectEvent(info, EVENT_TYPE.VIDEO_PROFILE_CHANGED, 0, SUB_EVENT_TYPE.DEFAULT_SUB_EVENT);
				}

				if (camera.m_nRecordVideoSource2UID == reqVideo.m_nUID)
				{
					// The second record slot also falls back to the second-source video and
					// SOURCE2.
					camera.m_nRecordVideoSource2UID = GetSecondVideoUID(orgVideo.m_byteOID);
					camera.m_RecordVideoSource2 = VIDEO_SOURCE.SOURCE2;

					foreach (Unit unit in unitList)
					{
						if (unit.m_nUID == camera.m_nRecordVideoSource2UID || camera.m_nRecordVideoSource2UID == 0)
						{
							// 1번 Channel이면 Anyway, 10번 Channel이라면 Enable 상태인 Video만
							if ((unit.m_nStatus & (int)UNIT_STATUS.ENABLE) == (int)UNIT_STATUS.ENABLE || camera.m_nRecordVideoSource2UID == 0)
							{
								foreach (Video video in videoList)
								{
									if (camera.m_byteOID[7] == video.m_byteOID[7])
									{
										if (video.m_nStatus == (int)UNIT_STATUS.NONE)
										{
											camera.m_nRecordVideoSource2UID = video.m_nUID;
											camera.m_RecordVideoSource2 = GetVideoSourceIndex(video.m_byteOID[8]);
											break;
										}
									}
								}
							}
						}
					}
					bModCamera = true;
				}

				if (camera.m_nMobileVideoSourceUID == reqVideo.m_nUID)
				{
					// The mobile slot falls back to the tenth-source video and reports
					// EncodingSecond as its profile.
					camera.m_nMobileVideoSourceUID = GetTenthVideoUID(orgVideo.m_byteOID);
					camera.m_MobileVideoSource = VIDEO_SOURCE.SOURCE10;

					foreach (Unit unit in unitList)
					{
						if (unit.m_nUID == camera.m_nMobileVideoSourceUID || camera.m_nMobileVideoSourceUID == 0)
						{
							// 0번 Channel이면 Anyway, 1번 Channel이라면 Enable 상태인 Video만
							if ((unit.m_nStatus & (int)UNIT_STATUS.ENABLE) == (int)UNIT_STATUS.ENABLE || camera.m_nMobileVideoSourceUID == 0)
							{
								foreach (Video video in videoList)
								{
									if (camera.m_byteOID[7] == video.m_byteOID[7])
									{
										if (video.m_nStatus == (int)UNIT_STATUS.NONE)
										{
											camera.m_nMobileVideoSourceUID = video.m_nUID;
											camera.m_MobileVideoSource = GetVideoSourceIndex(video.m_byteOID[8]);
											break;
										}
									}
								}
							}
						}
					}
					bModCamera = true;
					InsertLog(LOG_TYPE.LOG_UNIT_MODIFY, camera, 4);

					CameraVideoProfileInfo info = (new CameraVideoProfileInfo());
					info.m_Camera = (camera);
					info.m_nVideoProfile = (NIW_VIDEO_PROFILE.EncodingSecond);
					SendObjectEvent(info, EVENT_TYPE.VIDEO_PROFILE_CHANGED, 0, SUB_EVENT_TYPE.DEFAULT_SUB_EVENT);
				}

				if (bModCamera)
				{
					// A failed database write is only logged; the in-memory camera keeps its new
					// sources.
					if (UpdateUnitToDB(camera) != RET_TYPE.RT_SUCCESS)
					{
						NVRUtil.OutputDebugString(LEVEL_DEBUG.ERROR, this, string.Format("SetCameraVideoSource::UpdateUnitToDB camera Fail! UID[{0}] Name[{1}] Status[{2}] ###", camera.m_nUID, camera.m_strName, camera.m_nStatus));
					}
				}
			}
		}

		/// <summary>
		/// Finds a sibling of the given video by rewriting its OID. The string form keeps its first
		/// 16 characters and gets a fixed suffix, then it is converted back and looked up. Returns
		/// 0 when no video has that OID. Substring throws if the string form is shorter than 16
		/// characters.
		/// </summary>
		private UInt32 GetSecondVideoUID(Byte[] videoOID)
		{
			String strOID = "";
			NVRUtil.ConvertbyteOIDTostrOID(ref strOID, videoOID);
			strOID = string.Format("{0}0200", strOID.Substring(0, 16));

			Byte[] targetOID = new Byte[(int)CommonLib.DEF_UNIT.OID_LENGTH];
			NVRUtil.ConvertstrOIDTbyteOID(ref targetOID, strOID);

			Video video = GetVideoFromObjlist(targetOID);
			if (video != null)
			{
				return video.m_nUID;
			}

			return 0;
		}

		/// <summary>
		/// Same steps as GetSecondVideoUID, but with the tenth-source suffix.
		/// </summary>
		private UInt32 GetTenthVideoUID(Byte[] videoOID)
		{
			String strOID = "";
			NVRUtil.ConvertbyteOIDTostrOID(ref strOID, videoOID);
			strOID = string.Format("{0}0A00", strOID.Substring(0, 16));

			Byte[] targetOID = new Byte[(int)CommonLib.DEF_UNIT.OID_LENGTH];
			NVRUtil.ConvertstrOIDTbyteOID(ref targetOID, strOID);

			Video video = GetVideoFromObjlist(targetOID);
			if (video != null)
			{
				return video.m_nUID;
			}

			return 0;
		}

		/// <summary>
		/// Requests video settings for every video unit in the request, using the request's storage
		/// UID. Each CAMERA entry sets the SVNP flag from its parent device. The flag carries over
		/// to the entries after it, so a video uses the flag of the nearest camera before it in the
		/// list, and videos before any camera use false. An empty list returns success.
		/// </summary>
		private RET_TYPE RequestVideoInfoOnConnect(RequestObj reqObj)
		{
			bool bSVNP = false;

			for (int i = 0; i < reqObj.m_lstData.Count; i++)
			{
				Unit unit = reqObj.m_lstData[i] as Unit;
				if (unit != null)
				{
					if (unit.m_nType == UNIT_TYPE.CAMERA)
					{
						Device parent = GetUnitFromObjlist(unit.m_nParentPID) as Device;
						if (parent != null)
							bSVNP = UnitUtil.IsIPCam2(parent);
					}

					// Disabled videos are not queried. The first failed request ends the loop with
					// an error, and the requests already sent stay sent.
					if (unit.m_nType == UNIT_TYPE.VIDEO
						&& unit.m_nStatus != (int)UNIT_STATUS.DISABLE)
					{
						// 장치 연결 시 설정 변경 이벤트가 발생한 연결된 유닛의 Video 정보를 요청함
						if (RequestVideoInfo(reqObj.m_nStorageUID, unit as Video, bSVNP) !=
							RET_TYPE.RT_SUCCESS)
						{
							return RET_TYPE.RT_ERROR;
						}
					}
				}
			}

			return RET_TYPE.RT_SUCCESS;
		}

		/// <summary>
		/// 장치 유닛 연결시 발생하는 유닛 변경 이벤트 정보를 가지고 유닛 정보 갱신 루틴을 진행함
		/// 유닛 변경 이벤트 정보는 변경된 부모 유닛, 변경된 유닛 순서로 리스트에 들어 있음
		/// </summary>
		/// <param name="evtObj"></param>
		/// <returns></returns>
		private RET_TYPE RequestVideoInfoOnConnectEvent(EventObj evtObj)
		{
			bool bSVNP = false;

			for (int i = 0; i < evtObj.m_lstData.Count; i++)
			{
				Unit unit = evtObj.m_lstData[i] as Unit;
				if (unit != null)
				{
					if (unit.m_nType == UNIT_TYPE.CAMERA)
					{
						Device parent = GetUnitFromObjlist(unit.m_nParentPID) as Device;
						if (parent != null)
							bSVNP = UnitUtil.IsIPCam2(parent);
					}

					if (unit.m_nType == UNIT_TYPE.VIDEO
						&& unit.m_nStatus != (int)UNIT_STATUS.DISABLE)
					{
						// 장치 연결 시 설정 변경 이벤트가 발생한 연결된 유닛의 Video 정보를 요청함
						if (RequestVideoInfo(DEF_NETWORK.LOCAL_STORAGE_UID, unit as Video, bSVNP) !=
							RET_TYPE.RT_SUCCESS)
						{
							return RET_TYPE.RT_ERROR;
						}
					}
				}
			}

			return RET_TYPE.RT_SUCCESS;
		}

		/// <summary>
		/// Sends one VIDEOS_GETINFO request for a video. Both skip paths report success, so the
		/// callers' loops go on to the next unit.
		/// </summary>
		private RET_TYPE RequestVideoInfo(UInt32 storageUID, Video video, bool bSVNP)
		{
			// Video 설정 권한이 없고 SVNP가 아니면 패스
			if ((CheckVideoSettingPermission(video.m_nUnitCap) != RET_TYPE.RT_SUCCESS)
				&& (!bSVNP))
			{
				return RET_TYPE.RT_SUCCESS;	// 결과는 성공으로 함
			}

			// IV나 PD Video는 info를 요청하지 않음
			if ((((long)video.m_nUnitCap & (long)NICAP_VIDEO.IV) == (long)NICAP_VIDEO.IV)
				|| (((long)video.m_nUnitCap & (long)NICAP_VIDEO.PD) == (long)NICAP_VIDEO.PD))
			{
				// IV나 PD Video에서 ENABLE status긴 해도 한 번 지운 유닛이기 때문에서 info를 요청하지 않음
				if ((video.m_nStatus & (int)UNIT_STATUS.ENABLE) == (int)UNIT_STATUS.ENABLE)
				{
					return RET_TYPE.RT_SUCCESS;     // 결과는 성공으로 함
				}
			}

			// Video unit에 대한 설정정보를 요청함
			RequestObj reqObj = new RequestObj();
			// Each request gets a fresh sequence number from the manager.
			reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
			reqObj.m_nCommand = REQ_TYPE.GET_UNITINFO;
			reqObj.m_nSubCommand = SUB_REQ_TYPE.VIDEOS_GETINFO;
			reqObj.m_nStorageUID = storageUID;
			reqObj.m_lstData.Clear();
			// The video's own UID is stamped into its get-info object before that object becomes
			// the request payload.
			video.m_VideoGetInfo.m_nUID = video.m_nUID;
			reqObj.m_lstData.Add(video.m_VideoGetInfo);

			// 요청하고
			if (RequestToRemoting(reqObj) != RET_TYPE.RT_SUCCESS)
			{
				return RET_TYPE.RT_ERROR;
			}

			return RET_TYPE.RT_SUCCESS;
		}

		/// <summary>
		/// Grants permission only when the capability has the VIDEO_SET_NVP bit; any other
		/// capability set is refused.
		/// </summary>
		private RET_TYPE CheckVideoSettingPermission(UNIT_CAP unitCap)
		{
			if ((unitCap & UNIT_CAP.VIDEO_SET_NVP) == UNIT_CAP.VIDEO_SET_NVP)
			{
				// NVP이면 권한이 있는 것으로 함... BasicNVR, NUC 케이스
				return RET_TYPE.RT_SUCCESS;
			}

			return RET_TYPE.RT_ERROR;			
		}

		/// <summary>
		/// 이벤트 정보를 가진(연결 이벤트와 기타 이벤트) 유닛 리스트를 가지고 오브젝트 리스트를 갱신함
		/// </summary>
		/// <param name="eventObj"></param>
		/// <returns></returns>
		private RET_TYPE UpdateDeviceObjlistWithEvent(EventObj eventObj, bool bConnected)
		{
			// Element 0 must be the device. The hard cast throws if it is another type, and a null
			// element returns error before anything changes.
			Device device = (Device)eventObj.m_lstData[0];
			if (device == null)
			{
				return RET_TYPE.RT_ERROR;
			}

			lock (lockObjList)
			{
				Device orgDevice = GetUnitFromObjlist(device.m_nUID) as Device;
				// A device missing from the object list or in UNDEFIND status is rejected without
				// touching the list.
				if (orgDevice == null || orgDevice.m_nStatus == (int)UNIT_STATUS.UNDEFIND) // ENABLE 보기에 따라서 ENABLE일수도 Disconnect일수도 있기 때문에
				{
					return RET_TYPE.RT_ERROR;
				}

				// The stored name, description and activated camera count replace the event's
				// values, so the event cannot overwrite these fields.
				device.m_strName = orgDevice.m_strName;
				device.m_strDescription = orgDevice.m_strDescription;
				device.m_nActivateCameraCount = orgDevice.m_nActivateCameraCount;

				if (UpdateUnitToObjlist(device) != RET_TYPE.RT_SUCCESS)
				{
					return RET_TYPE.RT_ERROR;
				}
			}
			device.m_nEventType = EVENT_TYPE.UNIT_CHANGED;
			
			// 변경된 유닛 리스트 갱신(두 번째 유닛부터)
			RequestObj reqObj = new RequestObj();
			reqObj.m_nSeqID = m_MstrSysManager.GetNextSeqID();
			// The request is addressed to the device's parent PID as its storage. The device
			// itself is not added to the payload.
			reqObj.m_nStorageUID = device.m_nParentPID;
			reqObj.m_nCommand = REQ_TYPE.GET;
			reqObj.m_nSubCommand = SUB_REQ_TYPE.UNIT_CHANGE;

			// Each later unit takes its identity fields (UID, depth, parent IDs, name,
			// description) from the stored unit with the same OID, then replaces it in the object
			// list. Units not found keep their own values.
			for (int i = 1; i < eventObj.m_lstData.Count; i++)
			{
				Unit unit = (Unit)eventObj.m_lstData[i];

				lock (lockObjList)
				{
					if (unit.m_nType == UNIT_TYPE.CAMERA)
					{
						Camera source = unit as Camera;
						Camera target = GetCameraFromObjlist((unit as Camera).m_byteOID);

						if (source != null && target != null)
						{
							// The stored camera is passed first and the event camera second, so
							// stored settings are copied onto the event camera, which then
							// replaces the stored one below.
							UpdateCameraWithConnection(target, source, bConnected);
						}
					}
					else if (unit.m_nType == UNIT_TYPE.ALARMIN)
					{
						AlarmIn target = GetAlarmInFromObjlist((unit as AlarmIn).m_byteOID);

						if (target != null)
						{
							// Alarm inputs also keep the stored preset; alarm outputs keep their
							// activation flag and index.
							unit.m_nUID = target.m_nUID;
							unit.m_nDepthL = target.m_nDepthL;
							unit.m_nDepthP = target.m_nDepthP;
							unit.m_nParentLID = target.m_nParentLID;
							unit.m_nParentPID = target.m_nParentPID;
							unit.m_strName = target.m_strName;
							unit.m_strDescription = target.m_strDescription;
							(unit as AlarmIn).m_nPreset = target.m_nPreset;
						}
					}
					else if (unit.m_nType == UNIT_TYPE.ALARMOUT)
					{
						AlarmOut target = GetAlarmOutFromObjlist((unit as AlarmOut).m_byteOID);

						if (target != null)
						{
							unit.m_nUID = target.m_nUID;
							unit.m_nDepthL = target.m_nDepthL;
							unit.m_nDepthP = target.m_nDepthP;
							unit.m_nParentLID = target.m_nParentLID;
							unit.m_nParentPID = target.m_nParentPID;
							unit.m_strName = target.m_strName;
							unit.m_strDescription = target.m_strDescription;
							(unit as AlarmOut).m_bActivated = target.m_bActivated;
							(unit as AlarmOut).m_nActivationIndex = target.m_nActivationIndex;
						}
					}
					else if (unit.m_nType == UNIT_TYPE.VIDEO)
					{
						Video source = unit as Video;
						Video target = GetVideoFromObjlist((unit as Video).m_byteOID);

						if (source != null && target != null)
						{
							(unit as Video).m_nUID = target.m_nUID;
							(unit as Video).m_nDepthL = target.m_nDepthL;
							(unit as Video).m_nDepthP = target.m_nDepthP;
							(unit as Video).m_nParentLID = target.m_nParentLID;
							(unit as Video).m_nParentPID = target.m_nParentPID;
							(unit as Video).m_strName = target.m_strName;
							(unit as Video).m_strDescription = target.m_strDescription;
						}
					}
					else
					{
						// Unit types other than camera, alarm in, alarm out and video are skipped
						// and left out of the request.
						continue;
					}

					// A failed object-list update is only logged; the unit is still added to the
					// request.
					if (UpdateUnitToObjlist(unit) != RET_TYPE.RT_SUCCESS)
					{
						NVRUtil.OutputDebugString(LEVEL_DEBUG.ERROR, this, string.Format("UpdateDeviceObjlistWithEvent::UpdateUnitToObjlist Fail! UID[{0}] Name[{1}] Status[{2}] ###", unit.m_nUID, unit.m_strName, unit.m_nStatus));
					}
				}
				
				unit.m_nEventType = EVENT_TYPE.UNIT_CHANGED;
				reqObj.m_lstData.Add(unit);
			}

			// On disconnect the object list is updated, but nothing is sent to the remote side.
			if (bConnected)
			{
				// 리모트에 유닛의 정보가 변경됨을 알리고 요청 넘김
				if (RequestToRemoting(reqObj) != RET_TYPE.RT_SUCCESS)
				{
					return RET_TYPE.RT_ERROR;
				}
			}

			return RET_TYPE.RT_SUCCESS;
		}

		/// <summary>
		/// Copies the first camera's settings onto the second. The UID is copied only when it is
		/// positive; otherwise the target keeps its own and an error is logged. On connect, the
		/// source status bits are added, MODEL is removed, record failure is cleared and record
		/// status goes through KeepCameraRecordStatus. On disconnect, the status becomes MODEL if
		/// the source has it and DISABLE otherwise. Always returns success.
		/// </summary>
		private RET_TYPE UpdateCameraWithConnection(Camera source, Camera target, bool bConnected)
		{
			if (source.m_nUID > 0)
			{
				target.m_nUID = source.m_nUID;
			}
			else
			{
				NVRUtil.OutputDebugString(LEVEL_DEBUG.ERROR, this, string.Format("UpdateCameraWithConnection Source UID is Invalid! source_UID[{0}] target_UID[{1}] Name[{2}] Status[{3}] ###", source.m_nUID, target.m_byteOID, source.m_strName, source.m_nStatus));
			}

			target.m_nDepthL = source.m_nDepthL;
			target.m_nDepthP = source.m_nDepthP;
			target.m_nParentLID = source.m_nParentLID;
			target.m_nParentPID = source.m_nParentPID;
			target.m_strDescription = source.m_strDescription;
			if (bConnected)
			{
				target.AddUnitStatus(source.m_nStatus);
				target.SubtractUnitStatus((int)UNIT_STATUS.MODEL);
				target.SetRecordFailStatus(RECORD_SUB_FAIL.NOT);
				// Camera Record Status를 Param 중 RES_RECORD_STATUS 만 변수에 보관하고 나머지는 Source를 따른다,
				KeepCameraRecordStatus(ref target, source);

				// 연결상태 변경 처리 시에는 CurrRecDisk에 대한 확인도 필요함
				if (target.m_Record.m_CurrRecDisk != source.m_Record.m_CurrRecDisk)
				{
					// A differing current recording disk is only logged; the source value is then
					// taken.
					NVRUtil.OutputDebugString(LEVEL_DEBUG.ERROR, this, string.Format("UpdateCameraWithConnection CurrentRecDisk Not Equal! UID[{0}] target_CurrentRecDisk[{1}] source_CurrentRecDisk[{2}] ###", source.m_nUID, target.m_Record.m_CurrRecDisk, source.m_Record.m_CurrRecDisk));
				}
				target.m_Record.m_CurrRecDisk = source.m_Record.m_CurrRecDisk;
			}
			else
			{
				if ((source.m_nStatus & (int)UNIT_STATUS.MODEL) == (int)UNIT_STATUS.MODEL)
				{
					target.SetUnitStatus((int)UNIT_STATUS.MODEL);
				}
				else
				{
					target.SetUnitStatus((int)UNIT_STATUS.DISABLE);
				}
				target.SetRecordFailStatus(RECORD_SUB_FAIL.NOT);
			}
			
			// Video and audio are turned on and covert mode off on every call, whatever the source
			// holds.
			target.m_bVideoOn = (int)FUNCTION_STATUS.ON;
			target.m_bAudioOn = (int)FUNCTION_STATUS.ON;
			target.m_bCovert = (int)FUNCTION_STATUS.OFF;
			target.m_bAudioRecOn = source.m_bAudioRecOn;

			target.m_Record.m_nScheduleUID = source.m_Record.m_nScheduleUID;
			target.m_Record.m_nRecType = source.m_Record.m_nRecType;
			target.m_Record.m_nMotionPreRecTime = source.m_Record.m_nMotionPreRecTime;
			target.m_Record.m_nMotionPostRecTime = source.m_Record.m_nMotionPostRecTime;
			target.m_Record.m_nAlarmPreRecTime = source.m_Record.m_nAlarmPreRecTime;
			target.m_Record.m_nAlarmPostRecTime = source.m_Record.m_nAlarmPostRecTime;
			target.m_Record.m_nVlossPreRecTime = source.m_Record.m_nVlossPreRecTime;
			target.m_Record.m_nVlossPostRecTime = source.m_Record.m_nVlossPostRecTime;
			target.m_Record.m_nAudioPreRecTime = source.m_Record.m_nAudioPreRecTime;
			target.m_Record.m_nAudioPostRecTime = source.m_Record.m_nAudioPostRecTime;
			target.m_Record.m_nIVPreRecTime = source.m_Record.m_nIVPreRecTime;
			target.m_Record.m_nIVPostRecTime = source.m_Record.m_nIVPostRecTime;

			target.m_Record.m_NormalRecFrameType = source.m_Record.m_NormalRecFrameType;
			target.m_Record.m_NormalRecFPS = source.m_Record.m_NormalRecFPS;
			target.m_Record.m_EventRecFrameType = source.m_Record.m_EventRecFrameType;
			target.m_Record.m_EventRecFPS = source.m_Record.m_EventRecFPS;
			target.m_Record.m_NormalMaxRecFrameType = source.m_Record.m_NormalMaxRecFrameType;
			target.m_Record.m_NormalMaxRecFPS = source.m_Record.m_NormalMaxRecFPS;
			target.m_Record.m_EventMaxRecFrameType = source.m_Record.m_EventMaxRecFrameType;
			target.m_Record.m_EventMaxRecFPS = source.m_Record.m_EventMaxRecFPS;

			target.m_Record.m_RecDisk = source.m_Record.m_RecDisk;
			target.m_Record.m_CurrRecDisk = source.m_Record.m_CurrRecDisk;
			// Write bandwidth is recomputed from the disk just assigned, so this step must follow
			// the CurrRecDisk copy.
			target.m_Record.m_nCurrRecDiskWriteBandwidth = GetDiskWriteBandwidth(target.m_Record.m_CurrRecDisk);

			target.m_Archive.m_ArchiveDisk = source.m_Archive.m_ArchiveDisk;

			target.m_lstLinkedAlarmInUID = source.m_lstLinkedAlarmInUID;
			target.m_nEventDuration = source.m_nEventDuration;

			// Camera Live / Record Video Source (Param)
			target.m_nVideoSourceCount = source.m_nVideoSourceCount;

			target.m_LiveVideoSource = source.m_LiveVideoSource;
			target.m_LiveVideoSource2 = source.m_LiveVideoSource2;
			target.m_RecordVideoSource = source.m_RecordVideoSource;
			target.m_RecordVideoSource2 = source.m_RecordVideoSource2;
			target.m_MobileVideoSource = source.m_MobileVideoSource;

			target.m_nLiveVideoSourceUID = source.m_nLiveVideoSourceUID;
			target.m_nLiveVideoSource2UID = source.m_nLiveVideoSource2UID;
			target.m_nRecordVideoSourceUID = source.m_nRecordVideoSourceUID;
			target.m_nRecordVideoSource2UID = source.m_nRecordVideoSource2UID;
			target.m_nEventRecordingProfileOn = source.m_nEventRecordingProfileOn;
			target.m_nMobileVideoSourceUID = source.m_nMobileVideoSourceUID;
			target.m_NormalCamResolution = source.m_NormalCamResolution;
			target.m_NormalCamQuality = source.m_NormalCamQuality;
			target.m_NormalCamFrameRate = source.m_NormalCamFrameRate;

			target.m_bActivated = source.m_bActivated;
			target.m_nActivationIndex = source.m_nActivationIndex;

			target.m_Record.m_nAutoRemoveDay = source.m_Record.m_nAutoRemoveDay;

			// The name is taken from the source only when the camera has exactly one video source.
			if (source.m_nVideoSourceCount == 1)
			{
				target.m_strName = source.m_strName;
			}

			target.m_Record.m_RemovedRecDisk = source.m_Record.m_RemovedRecDisk;
			target.m_Record.m_nRemovedScheduleUID = source.m_Record.m_nRemovedScheduleUID;
			target.m_bAutoRecoveryBackupOn = source.m_bAutoRecoveryBackupOn;

			target.m_bUseVA = source.m_bUseVA;
			target.m_bRecEncryptOn = source.m_bRecEncryptOn;

			return RET_TYPE.RT_SUCCESS;
		}

		/// <summary>
		/// Forwards a disconnect request for the unit whose UID is in the first payload element. A
		/// missing unit sets NO_SRC_VALUE and returns error.
		/// </summary>
		private RET_TYPE DisconnectToUnit(RequestObj reqObj)
		{
			Unit unit = GetUnitFromObjlist(((Unit)reqObj.m_lstData[0]).m_nUID);
			if (unit == null)
			{
				reqObj.m_nResCode = RES_CODE.NO_SRC_VALUE;
				return RET_TYPE.RT_ERROR;
			}

			//Client에서 Request할 때는 storageUID가 없으므로 System Manager가 넣어준다.
			if (unit.m_nType == UNIT_TYPE.MX_SERVER)
			{
				reqObj.m_nStorageUID = unit.m_nUID;
			}
			else if (unit.m_nType == UNIT_TYPE.AVM || unit.m_nType == UNIT_TYPE.ENC ||
					unit.m_nType == UNIT_TYPE.VIDEO_PUSH_DEVICE || unit.m_nType == UNIT_TYPE.DEC)
			{
				reqObj.m_nStorageUID = unit.m_nParentPID;
			}

			// The payload is replaced by the object list's unit for that UID.
			reqObj.m_lstData.Clear();
			reqObj.m_lstData.Add(unit);

			if (RequestToRemoting(reqObj) != RET_TYPE.RT_SUCCESS)
			{
				return RET_TYPE.RT_ERROR;
			}

			return RET_TYPE.RT_SUCCESS;
		}

		private RET_TYPE DisconnectDeviceAfterRegister(RequestObj reqObj)
		{
			// The request's m_nParam carries the UID of the device to disconnect; a missing device
			// returns error.
			Device device = GetUnitFromObjlist((UInt32)reqObj.m_nParam) as Device;
			if (device == null)
			{
				return RET_TYPE.RT_ERROR;
			}

			return DisconnectDevice(device, SUB_REQ_TYPE.DEFAULT_SUB_REQ);
		}

		/// <summary>
		/// Sends an out-of-band request to the device's parent with the device as the only payload,
		/// using the caller's subcommand.
		/// </summary>
		private RET_TYPE DisconnectDevice(Device device, SUB_REQ_TYPE subReq)
		{
			//Disconnection 포트를 통해서 SM-> SM으로 넘긴다.
			RequestObj req = new RequestObj();
			req.m_nSeqID = m_MstrSysManager.GetNextSeqID();
			req.m_nStorageUID = device.m_nParentPID;

			//remoting으로 받는 쪽에 SetTerminate(Ack)를 outofband로 보내도록...
			req.m_nCommand = REQ_TYPE.SET_OUTOFBAND;
			req.m_nSubCommand = subReq;
			//SM-SM간일때, Device 개체를 담아서 보냄.
			req.m_lstData.Add(device);

			if (RequestToRemoting(req) != RET_TYPE.RT_SUCCESS)
			{
				return RET_TYPE.RT_ERROR;
			}

			return RET_TYPE.RT_SUCCESS;
		}

		private RET_TYPE OnDisconnectUnit(RequestObj reqObj)
		{
			// Returns error only when the unit is not found. Otherwise the stored unit is marked
			// DISABLE and passed to UpdateUnitFamilyWithResponse with a success code and DISABLE
			// status.
			Unit unit = GetUnitFromObjlist(((Unit)reqObj.m_lstData[0]).m_nUID);
			if (unit == null)
			{
				return RET_TYPE.RT_ERROR;
			}

			unit.SetUnitStatus((int)UNIT_STATUS.DISABLE);
			
			if (reqObj.m_nCommand == REQ_TYPE.SET_OUTOFBAND)
			{
				// Out-of-band requests have their subcommand rewritten to
				// DISCONNECT_FOR_CHANGE_UNIT before the family update receives the request.
				reqObj.m_nSubCommand = SUB_REQ_TYPE.DISCONNECT_FOR_CHANGE_UNIT;
			}

			// UnitFamily와 함께 연결해지
			UpdateUnitFamilyWithResponse(reqObj, ref unit, (int)CommonLib.RES_CODE.SUCCESS, false, UNIT_STATUS.DISABLE);

			return RET_TYPE.RT_SUCCESS;
		}

		#endregion
	}
}
