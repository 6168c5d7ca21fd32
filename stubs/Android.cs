// Stand-in for Android and its Java types (Mono.Android). The Xamarin binding runs only on an
// Android device, which these machines lack; this file holds only the members that the plug-in and
// the example use, doing their work on this machine: Uri.Builder makes the string that Android's
// builder makes, and ContentResolver opens the local file that a file URI names.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Java.Lang
{
    public class Object
    {
    }
}

namespace Java.IO
{
    public class FileDescriptor
    {
        internal FileDescriptor(Stream stream)
        {
            Stream = stream;
        }

        internal Stream Stream { get; }
    }

    public class FileInputStream
    {
        private readonly Stream stream;

        public FileInputStream(FileDescriptor fileDescriptor)
        {
            stream = fileDescriptor.Stream;
        }

        /// <summary>
        /// The bytes left to read.
        /// </summary>
        public int Available()
        {
            return (int)(stream.Length - stream.Position);
        }

        /// <summary>
        /// Reads up to buffer.Length bytes and gives their count, or -1 at the end of the file.
        /// </summary>
        public int Read(byte[] buffer)
        {
            int count = stream.Read(buffer, 0, buffer.Length);
            return count == 0 && buffer.Length > 0 ? -1 : count;
        }
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string uriString;

        private Uri(string uriString)
        {
            this.uriString = uriString;
        }

        public static Uri Parse(string uriString)
        {
            return new Uri(uriString);
        }

        public override string ToString()
        {
            return uriString;
        }

        /// <summary>
        /// Makes "scheme:", or "scheme://authority" followed by "?name=value" pairs joined by
        /// "&amp;", with names and values percent-encoded as Android's Uri.encode does.
        /// </summary>
        public class Builder
        {
            private string scheme;
            private string authority;
            private readonly StringBuilder query = new StringBuilder();

            public Builder Scheme(string scheme)
            {
                this.scheme = scheme;
                return this;
            }

            public Builder Authority(string authority)
            {
                this.authority = authority;
                return this;
            }

            public Builder AppendQueryParameter(string key, string value)
            {
                if (query.Length > 0)
                {
                    query.Append('&');
                }
                query.Append(Encode(key)).Append('=').Append(Encode(value));
                return this;
            }

            public Uri Build()
            {
                StringBuilder uri = new StringBuilder();
                if (scheme != null)
                {
                    uri.Append(scheme).Append(':');
                }
                if (authority != null)
                {
                    uri.Append("//").Append(authority);
                }
                if (query.Length > 0)
                {
                    uri.Append('?').Append(query);
                }
                return new Uri(uri.ToString());
            }

            public override string ToString()
            {
                return Build().ToString();
            }

            /// <summary>
            /// Letters, digits and _-!.~'()* stay; every other UTF-8 byte becomes %XX. Null stays
            /// empty.
            /// </summary>
            private static string Encode(string text)
            {
                StringBuilder encoded = new StringBuilder();
                foreach (byte b in Encoding.UTF8.GetBytes(text ?? string.Empty))
                {
                    char c = (char)b;
                    if (char.IsAsciiLetterOrDigit(c) || "_-!.~'()*".IndexOf(c) >= 0)
                    {
                        encoded.Append(c);
                    }
                    else
                    {
                        encoded.Append('%').Append(b.ToString("X2"));
                    }
                }
                return encoded.ToString();
            }
        }
    }
}

namespace Android.OS
{
    public class Bundle
    {
        internal readonly Dictionary<string, Java.Lang.Object> Values = new Dictionary<string, Java.Lang.Object>();

        /// <summary>
        /// The value put under the key, or null.
        /// </summary>
        public Java.Lang.Object GetParcelable(string key)
        {
            return Values.TryGetValue(key, out Java.Lang.Object value) ? value : null;
        }
    }

    public class ParcelFileDescriptor : IDisposable
    {
        internal ParcelFileDescriptor(Stream stream)
        {
            FileDescriptor = new Java.IO.FileDescriptor(stream);
        }

        public Java.IO.FileDescriptor FileDescriptor { get; }

        public void Dispose()
        {
            FileDescriptor.Stream.Dispose();
        }
    }
}

namespace Android.Content
{
    using Android.OS;
    using Uri = Android.Net.Uri;

    [Flags]
    public enum ActivityFlags
    {
        ClearTask = 0x8000,
        NewTask = 0x10000000
    }

    public class Intent
    {
        public const string ActionView = "android.intent.action.VIEW";

        public Intent(string action, Uri data)
        {
            Action = action;
            Data = data;
        }

        public string Action { get; }

        public Uri Data { get; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>
        /// Null until an extra is put.
        /// </summary>
        public Bundle Extras { get; private set; }

        /// <summary>
        /// Replaces the flags, as Android's does.
        /// </summary>
        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent PutExtra(string name, Java.Lang.Object value)
        {
            Extras ??= new Bundle();
            Extras.Values[name] = value;
            return this;
        }
    }

    public class Context
    {
        public ContentResolver ContentResolver { get; } = new ContentResolver();
    }

    public class ContentResolver
    {
        /// <summary>
        /// Opens the local file that a file URI names; this stand-in reads only ("r").
        /// </summary>
        public ParcelFileDescriptor OpenFileDescriptor(Uri uri, string mode)
        {
            if (mode != "r")
            {
                throw new NotSupportedException("This stand-in opens files for reading only, not in mode \"" + mode + "\"");
            }
            string path = new System.Uri(uri.ToString()).LocalPath;
            return new ParcelFileDescriptor(File.OpenRead(path));
        }
    }
}

namespace Android.Runtime
{
    public static class ResourceIdManager
    {
        /// <summary>
        /// On a device this maps the library's resource ids into the app's; here there are none
        /// to map.
        /// </summary>
        public static void UpdateIdValues()
        {
        }
    }
}
