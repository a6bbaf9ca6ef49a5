/*
 * Declares the operations a collector exposes, covering filter, start time, password, collection,
 * cancellation and cleanup, plus two delegate types a caller registers to hear of progress and
 * completion.
 */
using System;

namespace SyleTra
{
    public delegate void CallbackProgress(string strSrc, string strDest);
    public delegate void CallbackComplete(string strPackagePath, uint uiCollected);

    public interface ISyleTra
    {
        void SetObjectsToCollect(uint uiFilter);
        uint GetObjectsToCollect();
        void SetStartTime(DateTime time);
        DateTime GetStartTime();
        bool SetPassword(string strPassword);
        bool Collect(string sPackagePathName);
        bool CancelCollection();
        void RegisterDelegateProgressCallback(CallbackProgress delProgress);
        void RegisterDelegateCompletionCallback(CallbackComplete delCompletion);
        void Cleanup();
        void KeepLoggingChange();
    }
}
