namespace Quanonor.PocketPC.Wireless.Hitchhiker.Notifications
{
    using WlanApi;
    using WlanApi.Interop;
    using WlanApi.Interop.Wlan;

    public interface ILaunchApplicationNotificationView
    {
        /// <summary>
        /// Agent is settable so the view can be reused for another connection.
        /// </summary>
        WlanAgent Agent
        {
            get; set;
        }

        void Show();
        void Hide();
    }
}
