/*
 * Two single-method callback contracts: one receives a Notification, the other runs work taking no
 * arguments.
 */
namespace OracleInternal.NotificationServices
{
    internal interface CallBack
    {
        void notification_callback(Notification n);
    }


    internal interface IThreadRunnable
    {
        void Run();
    }
}
