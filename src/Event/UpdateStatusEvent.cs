/*
 * Prism event carrying status text, published after a profile save or load and empty after a
 * cancelled dialog.
 */
using Prism.Events;

namespace Thorlabs.Device.Plugin.Event
{
    public class UpdateStatusEvent : PubSubEvent<string> { }
}
