/*
 * UnauthorizedAccessException that also carries the AJV device it concerns, readable through FF.
 */
using System;

namespace A
{
    internal sealed class WZV : UnauthorizedAccessException, ITV
    {
        AJV associatedDevice;

        public WZV(AJV device, string message) : base(message)
        {
            FF = device;
        }

        public AJV FF
        {
            get { return associatedDevice; }
            private set { associatedDevice = value; }
        }
    }
}
