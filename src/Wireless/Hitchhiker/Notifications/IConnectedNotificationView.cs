/*
 * Contract for a connected notification view that holds a WlanAgent and a launch-application view,
 * and can be shown or hidden.
 */
namespace Quanonor.PocketPC.Wireless.Hitchhiker.Notifications
{

    public interface IConnectedNotificationView
    {
        WlanAgent Agent
        {
            get; set;
        }

        ILaunchApplicationNotificationView LaunchApplicationView
        {
            get; set;
        }

        void Show();
        void Hide();
    }
}
