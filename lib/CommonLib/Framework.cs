/*
 * Managers talk to each other through paired objects: a manager hands an IManInput to another
 * manager's IManInputSink, requests go from input to sink, and responses and events come back from
 * sink to input. The sink's AcceptInput must run before the input is used, because until then both
 * sides answer -1. A RequestObj carries a requestor stack, so each manager pushes its type and
 * sequence id before forwarding a request and pops them to route the answer back. ObjectCopier
 * deep-copies data objects by reflection.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace CommonLib
{
    public delegate int DeleOnResponse(RequestObj resObj);
    public delegate int DeleOnEvent(EventObj eventObj);
    public delegate int DeleRequest(RequestObj reqObj);

    /// <summary>
    /// Base of every manager: keeps the inputs it hands to other managers and the sinks through
    /// which other managers reach it.
    /// </summary>
    public abstract class BaseMan
    {
        protected MAN_TYPE m_nManType;
        protected List<IManInput> m_lstInput = new List<IManInput>();
        protected List<IManInputSink> m_lstInputSink = new List<IManInputSink>();
        /// <summary>
        /// Shared counter behind GetNextSeqID, changed only through Interlocked so concurrent
        /// callers never get the same value.
        /// </summary>
        private int m_nSeqID;

        public MAN_TYPE ManType { get { return m_nManType; } }

        public IManInput GetInput(MAN_TYPE dest)
        {
            // Returns null when no input targets dest, and the first match when several do.
            return m_lstInput.Find(input => input.m_nDestManType == dest);
        }

        public IManInputSink GetInputSink(MAN_TYPE dest)
        {
            return m_lstInputSink.Find(sink => sink.m_nDestManType == dest);
        }

        /// <summary>Next sequence id, thread-safe; 0 is never given out (it means "unset").</summary>
        public uint GetNextSeqID()
        {
            uint nSeqID;
            do
            {
                // The int counter wraps from int.MaxValue to int.MinValue, which as uint is the
                // next number, 0x7FFFFFFF then 0x80000000. After 0xFFFFFFFF (int -1) it wraps to
                // 0, which the loop skips, so the sequence restarts at 1.
                nSeqID = (uint)Interlocked.Increment(ref m_nSeqID);
            } while (nSeqID == 0);
            return nSeqID;
        }

        public abstract int StartService();
        public abstract int StopService();
        public abstract int PauseService();
        public abstract int ContinueService();
        public abstract int AcceptInput(IManInput input);
        public abstract int Request(RequestObj reqObj);
        public abstract int OnResponse(RequestObj resObj);
        public abstract int OnEvent(EventObj eventObj);
    }

    /// <summary>
    /// A manager's way into another manager: Request reaches the sink that accepted this input,
    /// OnResponse and OnEvent come back to the owner.
    /// </summary>
    public abstract class IManInput
    {
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        /// <summary>
        /// Set only by IManInputSink.AcceptInput and null until then, so Request fails with -1
        /// before the pairing.
        /// </summary>
        internal IManInputSink m_Sink;

        public MAN_TYPE ManType { get { return m_nManType; } }

        public virtual int Request(RequestObj reqObj)
        {
            // The field is read once into a local, so the value tested for null is the same one
            // that is called, even if the field changes in between.
            IManInputSink sink = m_Sink;
            if (sink == null)
            {
                return -1;
            }
            return sink.Request(reqObj);
        }

        public abstract int OnResponse(RequestObj resObj);
        public abstract int OnEvent(EventObj eventObj);
    }

    /// <summary>
    /// The receiving end of an IManInput: requests arrive here, answers and events go back to the
    /// input it accepted.
    /// </summary>
    public abstract class IManInputSink
    {
        public MAN_TYPE m_nManType;
        public MAN_TYPE m_nDestManType;
        protected IManInput m_Input;

        public abstract int Request(RequestObj reqObj);

        /// <summary>
        /// Links both directions: afterwards input.Request reaches this sink, and this sink's
        /// OnResponse and OnEvent reach input. A later call replaces m_Input. It always returns 0.
        /// </summary>
        public int AcceptInput(IManInput input)
        {
            m_Input = input;
            input.m_Sink = this;
            return 0;
        }

        public int OnResponse(RequestObj resObj)
        {
            IManInput input = m_Input;
            // -1 when no input has been accepted, which is the same convention IManInput.Request
            // uses.
            return input == null ? -1 : input.OnResponse(resObj);
        }

        public int OnEvent(EventObj eventObj)
        {
            IManInput input = m_Input;
            return input == null ? -1 : input.OnEvent(eventObj);
        }
    }

    public class BaseObj
    {
        public BASE_OBJ_TYPE m_nBaseType;
        public UNIT_TYPE m_nType;
    }

    /// <summary>Copies data objects deeply, so a copy shares no list or settings object with its source.</summary>
    public static class ObjectCopier
    {
        public static object DeepCopy(object obj)
        {
            // Strings and boxed value types are returned as they are. A value type is copied again
            // when field.SetValue stores it in the clone.
            if (obj == null || obj is string || obj.GetType().IsValueType)
            {
                return obj;
            }
            Type type = obj.GetType();
            if (type.IsArray)
            {
                Array source = (Array)obj;
                // Clone gives a shallow array copy. Value-type elements are then already
                // independent, and reference elements are replaced one by one with their deep
                // copies.
                Array copy = (Array)source.Clone();
                if (!type.GetElementType().IsValueType)
                {
                    for (int i = 0; i < source.Length; i++)
                    {
                        copy.SetValue(DeepCopy(source.GetValue(i)), i);
                    }
                }
                return copy;
            }
            if (obj is System.Collections.IList && type.IsGenericType)
            {
                // Generic lists are rebuilt through their parameterless constructor and each item
                // is copied. Any other IList falls through to the namespace check.
                System.Collections.IList copy = (System.Collections.IList)Activator.CreateInstance(type);
                foreach (object item in (System.Collections.IList)obj)
                {
                    copy.Add(DeepCopy(item));
                }
                return copy;
            }
            // Objects of types outside CommonLib are shared by reference with the source, not
            // copied.
            if (type.Namespace == null || !type.Namespace.StartsWith("CommonLib"))
            {
                return obj;
            }
            // No constructor or field initializer runs here, so every field, private ones
            // included, gets its value only from the loop below.
            object clone = System.Runtime.Serialization.FormatterServices.GetUninitializedObject(type);
            foreach (System.Reflection.FieldInfo field in GetAllFields(type))
            {
                field.SetValue(clone, DeepCopy(field.GetValue(obj)));
            }
            return clone;
        }

        private static IEnumerable<System.Reflection.FieldInfo> GetAllFields(Type type)
        {
            // Each level is walked with DeclaredOnly, because GetFields does not return a base
            // class's private fields, and DeclaredOnly keeps a field from appearing twice.
            for (; type != null && type != typeof(object); type = type.BaseType)
            {
                foreach (System.Reflection.FieldInfo field in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.DeclaredOnly))
                {
                    yield return field;
                }
            }
        }
    }

    /// <summary>Who asked, last in first out: each manager pushes itself before passing a request on.</summary>
    public class RequestorStack
    {
        /// <summary>
        /// The end of the list is the top of the stack.
        /// </summary>
        private readonly List<KeyValuePair<MAN_TYPE, uint>> m_lstEntry = new List<KeyValuePair<MAN_TYPE, uint>>();

        public int Count { get { return m_lstEntry.Count; } }

        public void Push(MAN_TYPE type, uint nSeqID)
        {
            m_lstEntry.Add(new KeyValuePair<MAN_TYPE, uint>(type, nSeqID));
        }

        public bool Pop(ref MAN_TYPE type, ref uint nSeqID)
        {
            // On an empty stack the ref arguments are left unchanged.
            if (m_lstEntry.Count == 0)
            {
                return false;
            }
            KeyValuePair<MAN_TYPE, uint> entry = m_lstEntry[m_lstEntry.Count - 1];
            m_lstEntry.RemoveAt(m_lstEntry.Count - 1);
            type = entry.Key;
            nSeqID = entry.Value;
            return true;
        }

        public RequestorStack Copy()
        {
            RequestorStack copy = new RequestorStack();
            // KeyValuePair is a struct, so the copy holds its own entries and a Push or Pop on
            // either stack doesn't affect the other.
            copy.m_lstEntry.AddRange(m_lstEntry);
            return copy;
        }
    }

    public class RequestObj
    {
        public REQ_TYPE m_nCommand;
        public SUB_REQ_TYPE m_nSubCommand;
        public RES_CODE m_nResCode;
        public uint m_nSeqID;
        public uint m_nStorageUID;
        public long m_nParam;
        public int m_nParam2;
        public List<BaseObj> m_lstData = new List<BaseObj>();
        public bool m_bSyncResponse;
        public ushort m_lSessionID;
        public NIW_PROTOCOL_TYPE m_ProtocolType;
        public RequestorStack m_Requestor = new RequestorStack();

        /// <summary>A copy with its own data list and requestor stack.</summary>
        public RequestObj Copy()
        {
            // MemberwiseClone shares every reference field, so the list and the stack are replaced
            // below. The BaseObj elements in the new list are still the same objects as in the
            // source.
            RequestObj copy = (RequestObj)MemberwiseClone();
            copy.m_lstData = new List<BaseObj>(m_lstData);
            copy.m_Requestor = m_Requestor.Copy();
            return copy;
        }

        public void PushRequestor(MAN_TYPE type, uint nSeqID)
        {
            m_Requestor.Push(type, nSeqID);
        }

        /// <returns>0 when an entry was taken, -1 when the stack is empty</returns>
        public int PopRequestor(ref MAN_TYPE type, ref uint nSeqID)
        {
            // After PushRequestor(A, 5) and PushRequestor(B, 9), the first call yields B and 9 and
            // returns 0, the second yields A and 5, and a third returns -1.
            return m_Requestor.Pop(ref type, ref nSeqID) ? 0 : -1;
        }
    }

    public class RequestDBObj : RequestObj
    {
        public QUERY_MODE m_nQryMode;
        public BaseObj m_qryObj;
    }

    public class EventObj : BaseObj
    {
        public EVENT_TYPE m_nCommand;
        public SUB_EVENT_TYPE m_nSubCommand;
        public int m_nParam;
        public DRIVE_INDEX m_nParam2;
        public uint m_nUID;
        /// <summary>
        /// Set to the local time when the event object is constructed.
        /// </summary>
        public DateTime m_tEvent = DateTime.Now;
        public List<BaseObj> m_lstData = new List<BaseObj>();
        public ushort m_lSessionID;
        public string m_strLogMsg;
    }
}
