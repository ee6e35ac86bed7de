namespace Up2Date
{
    /// <summary>
    /// Life cycle of a notifier that watches a source on its own thread.
    /// </summary>
    public interface INotificator
    {
        void start();
        void update();
        void stop();
        void pause();
        void resume();
    }
}
