/*
 * Delegate for a finished back-to-centre event, passing previous and current indexes.
 */
namespace Season1
{
    public delegate void BackCenterFinishEvent(int nPreIndex, int nCurIndex);
}
