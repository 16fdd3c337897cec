/*
 * Holds the event-id string that LaserDeviceCompact publishes after saving an updated serial
 * number.
 */
using Aurora;
using Aurora.Api;
using Aurora.View;
using System.IO.Ports;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace AuroraLaser.Coherent.Compact
{
    public class LaserEvent
    {
        public const string EVENT_ID_SerialNumberUpdate = "EVENT_ID_SerialNumberUpdate";
    }

}
