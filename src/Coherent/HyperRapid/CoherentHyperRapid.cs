/*
 * Two contracts let outside code switch a laser's shot output and its external shutter, and read
 * them back, with each call choosing the laser by an integer number.
 */
using Aurora;
using AuroraLaser.Coherent.Compact;
using AuroraLaser.Coherent.Compact.Views;
using AuroraLaser.IPG.YLPP;
using System.Collections.Concurrent;

namespace AuroraLaser.Coherent.HyperRapid
{
    public interface IExternalLaserShot
    {
        /// <summary>
        /// The setter takes a bool, while GetLaserShot reports an int for the same laser number.
        /// </summary>
        void SetLaserShot(int iLaserNo, bool bLaserShotOn);
        int GetLaserShot(int iLaserNo);
    }

    public interface IExternalShutter
    {
        void SetExternalShutterOpen(int iLaserNo, bool bOpen);
        bool IsExternalShutterOpened(int iLaserNo);

        // Disp Laser Shutter를 APP에서 Open한다.
        void SetDispLaser(bool bOn);
    }
}
