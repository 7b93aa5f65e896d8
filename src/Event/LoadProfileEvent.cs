/*
 * Prism pub-sub event with a string payload; RibbonContentEventHandler answers it by loading a
 * profile.
 */
using Prism.Events;

namespace Thorlabs.Device.Plugin.Event
{
    public class LoadProfileEvent : PubSubEvent<string> { }
}
