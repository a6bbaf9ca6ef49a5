using System;

namespace SyleTra
{
    interface ICallback
    {
        /// <summary>
        /// Called once per copied file with its source and destination paths.
        /// </summary>
        void OnProgress(string strSrc, string strDest);
        /// <summary>
        /// Receives the package path and the mask of the items collected.
        /// </summary>
        void OnCompletion(string strPackagePath, UInt32 uiCollected);
    }
}
