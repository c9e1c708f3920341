/*
 * Wraps a native GapiDraw input object. The two protected overrides give the GapiObjectRef base
 * the native create and destroy calls for its handle. Each public member passes that handle to a
 * native call and sends the result through CheckResult.
 */
using System;
using System.Windows.Forms;

namespace GapiDrawNet
{
    public class GapiInput : GapiObjectRef
    {
        #region Protected Members

        protected override IntPtr CreateHandle()
        {
            return GdApi.CGapiInput_Create();
        }
        protected override GapiResult DestroyHandle()
        {
            return GdApi.CGapiInput_Destroy(Handle);
        }

        #endregion

        #region Public Methods

        public void OpenInput()
        {
            CheckResult(GdApi.CGapiInput_OpenInput(Handle));
        }
        /// <summary>
        /// Each read makes a fresh native query, so two reads can return different key states.
        /// </summary>
        public KeyList KeyList
        {
            get
            {
                KeyList keyState;
                CheckResult(GdApi.CGapiInput_GetKeyList(Handle, out keyState));
                return keyState;
            }
        }

        public void CloseInput()
        {
            CheckResult(GdApi.CGapiInput_CloseInput(Handle));
        }

        #endregion
    }
}
