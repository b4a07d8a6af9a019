/*
 * Contract for a launch-application notification view that is bound to a WlanAgent and can be
 * shown or hidden.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker.Notifications
{

    public interface ILaunchApplicationNotificationView
    {
        WlanAgent Agent
        {
            get; set;
        }

        void Show();
        void Hide();
    }
}
