/*
 * Wraps the MVVM Light default messenger. Each message is a MsgBase sent with its own msgId as the
 * token, and the event enums supply those ids.
 */
using GalaSoft.MvvmLight.Messaging;
using System;

namespace DalviTra
{
    /// <summary>
    /// 消息：msgId 同时是 Messenger 的 token
    /// </summary>
    public class MsgBase
    {
        public object msgId;
        public object data;
        public object tag;
        /// <summary>
        /// Lets a handler pass a result back to the sender.
        /// </summary>
        public Action<object> callBack;
    }

    public static class MessengerHelper
    {
        public static void Send(object msgId, object data = null, object tag = null, Action<object> callBack = null)
        {
            // Only recipients registered with an equal token receive the message. A boxed enum
            // value matches only the same enum value.
            Messenger.Default.Send(new MsgBase { msgId = msgId, data = data, tag = tag, callBack = callBack }, msgId);
        }

        public static void Register(object recipient, object msgId, Action<MsgBase> action)
        {
            Messenger.Default.Register(recipient, msgId, action);
        }
    }

    public enum HomeEvents
    {
        CopyOrMove_Show,
        OpenLocalPresentation,
        OpenFromOuterQJ,
        OpenFromOuterPPT,
        GotoHomeWindow,
        CoursewareListItemMakeIntoView,
        ScrollUserCoursewareView,
        DropPPTFile,
        DropPDFFile,
    }

    public enum CommonEvents
    {
        EndCoursewareEditName,
        Compent_Show,
        Compent_Close,
        CoursewareEditOperation,
        CoursewareEditRecover,
        CoursewareRefresh,
    }

    public enum WindowMessageType
    {
        Restore,
        PresentationNameChange,
    }

    public enum LoginEvents
    {
        Logout,
        UserRefresh,
    }
}
