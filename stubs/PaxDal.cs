// Stand-in for the PAX terminal's DAL (the device SDK: Com.Pax.Dal, .Entity, .Exceptions) and for
// the terminal itself. The SDK talks to the device's hardware, which these machines lack; this file
// holds only the members that the plug-in calls, and PaxDeviceStandIn, whose rear scanner reads
// the codes from a TextReader (one a line) instead of from a camera.
using System;
using System.IO;
using Com.Pax.Dal.Entity;

namespace Com.Pax.Dal.Entity
{
    public enum EScannerType
    {
        Rear
    }

    public enum EChannelType
    {
    }
}

namespace Com.Pax.Dal.Exceptions
{
    public class ChannelException : Exception
    {
    }
}

namespace Com.Pax.Dal
{
    public interface IDAL
    {
        IDalCommManager CommManager { get; }

        IScanner GetScanner(EScannerType type);
    }

    public interface IScanner
    {
        void Open();

        void Start(IScannerScanListener listener);

        void Close();
    }

    public interface IScannerScanListener
    {
        void OnCancel();

        void OnFinish();

        void onScannerRead(string code);
    }

    public interface IDalCommManager
    {
        void EnableChannelExclusive(EChannelType channelType, int timeout);

        bool EnableMultiPath();

        IChannel GetChannel(EChannelType channelType);
    }

    public interface IChannel
    {
        bool IsEnabled { get; }

        void Enable();

        void Disable();
    }

    /// <summary>
    /// The terminal: its rear scanner reads codes from the reader it is given.
    /// </summary>
    public class PaxDeviceStandIn : IDAL
    {
        private readonly IScanner rearScanner;

        public PaxDeviceStandIn(TextReader codes)
        {
            rearScanner = new TextScanner(codes);
        }

        public IDalCommManager CommManager => throw new NotSupportedException("This stand-in of the terminal has no comm manager");

        public IScanner GetScanner(EScannerType type)
        {
            return rearScanner;
        }

        /// <summary>
        /// Once opened and started, hands each non-blank line to onScannerRead until the reader
        /// ends, then calls OnFinish, or OnCancel when no code came.
        /// </summary>
        private class TextScanner : IScanner
        {
            private readonly TextReader codes;
            private bool isOpen;

            public TextScanner(TextReader codes)
            {
                this.codes = codes;
            }

            public void Open()
            {
                isOpen = true;
            }

            public void Close()
            {
                isOpen = false;
            }

            public void Start(IScannerScanListener listener)
            {
                if (!isOpen)
                {
                    throw new InvalidOperationException("The scanner is not open");
                }
                bool read = false;
                string line;
                while ((line = codes.ReadLine()?.Trim()) != null)
                {
                    if (line.Length > 0)
                    {
                        read = true;
                        listener.onScannerRead(line);
                    }
                }
                if (read)
                {
                    listener.OnFinish();
                }
                else
                {
                    listener.OnCancel();
                }
            }
        }
    }
}
