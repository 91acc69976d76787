// Stands in for Plugin.NFC: the headless phone's NFC reader; a tag held to it (`nfc TEXT`, Xamarin.Forms.Headless.DeviceState.RaiseNfc) is read or written.
using System;
using System.Linq;
using System.Text;
using Xamarin.Forms.Headless;

namespace Plugin.NFC
{
    public enum NFCNdefTypeFormat { Empty, WellKnown, Mime, Uri, External, Unknown, Unchanged, Reserved }

    public class NFCNdefRecord
    {
        public NFCNdefTypeFormat TypeFormat { get; set; }
        public string MimeType { get; set; } = "text/plain";
        public string ExternalDomain { get; set; }
        public string ExternalType { get; set; }
        public byte[] Payload { get; set; }
        public string Uri { get; set; }
        public string LanguageCode { get; set; }
        public string Message => NFCUtils.GetMessage(TypeFormat, Payload, Uri);
    }

    public interface ITagInfo
    {
        byte[] Identifier { get; }
        string SerialNumber { get; }
        bool IsWritable { get; set; }
        bool IsEmpty { get; }
        NFCNdefRecord[] Records { get; set; }
    }

    public class TagInfo : ITagInfo
    {
        public TagInfo(byte[] identifier, bool isNdef = true) { Identifier = identifier; SerialNumber = NFCUtils.ByteArrayToHexString(identifier); IsWritable = isNdef; }
        public byte[] Identifier { get; }
        public string SerialNumber { get; }
        public bool IsWritable { get; set; }
        public bool IsEmpty => Records == null || Records.Length == 0 || Records.All(r => r.TypeFormat == NFCNdefTypeFormat.Empty);
        public NFCNdefRecord[] Records { get; set; }
    }

    public static class NFCUtils
    {
        public static byte[] EncodeToByteArray(string text) => Encoding.UTF8.GetBytes(text ?? string.Empty);
        public static string ByteArrayToHexString(byte[] bytes) => bytes == null ? string.Empty : string.Concat(bytes.Select(b => b.ToString("X2")));
        public static string GetMessage(NFCNdefTypeFormat type, byte[] payload, string uri)
        {
            if (type == NFCNdefTypeFormat.Uri && !string.IsNullOrEmpty(uri)) return uri;
            if (payload == null || payload.Length == 0) return string.Empty;
            // An NDEF text record starts with a status byte (encoding bit, language code length) and the language code.
            if (type == NFCNdefTypeFormat.WellKnown && payload[0] < 0x20 && 1 + (payload[0] & 0x3F) <= payload.Length)
            {
                var skip = 1 + (payload[0] & 0x3F);
                return ((payload[0] & 0x80) != 0 ? Encoding.BigEndianUnicode : Encoding.UTF8).GetString(payload, skip, payload.Length - skip);
            }
            return Encoding.UTF8.GetString(payload);
        }
    }

    public delegate void NdefMessageReceivedEventHandler(ITagInfo tagInfo);
    public delegate void NdefMessagePublishedEventHandler(ITagInfo tagInfo);
    public delegate void TagDiscoveredEventHandler(ITagInfo tagInfo, bool format);
    public delegate void TagListeningStatusChangedEventHandler(bool isListening);

    public interface INFC
    {
        bool IsAvailable { get; }
        bool IsEnabled { get; }
        bool IsWritingTagSupported { get; }
        event NdefMessageReceivedEventHandler OnMessageReceived;
        event NdefMessagePublishedEventHandler OnMessagePublished;
        event TagDiscoveredEventHandler OnTagDiscovered;
        event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;
        void StartListening();
        void StopListening();
        void StartPublishing(bool clearMessage = false);
        void StopPublishing();
        void PublishMessage(ITagInfo tagInfo, bool makeReadOnly = false);
        void ClearMessage(ITagInfo tagInfo);
    }

    public static class CrossNFC
    {
        public static bool IsSupported => true;
        public static INFC Current { get; } = new NFCImplementation();
    }

    public sealed class NFCImplementation : INFC
    {
        bool listening, publishing;
        public bool IsAvailable => true;
        public bool IsEnabled => true;
        public bool IsWritingTagSupported => true;
        public event NdefMessageReceivedEventHandler OnMessageReceived;
        public event NdefMessagePublishedEventHandler OnMessagePublished;
        public event TagDiscoveredEventHandler OnTagDiscovered;
        public event TagListeningStatusChangedEventHandler OnTagListeningStatusChanged;

        // The text last written to a tag by the app (the phone shows it).
        public static string LastPublished { get; private set; }

        public void StartListening() { listening = true; Attach(); OnTagListeningStatusChanged?.Invoke(true); }
        public void StopListening() { listening = false; OnTagListeningStatusChanged?.Invoke(false); }
        public void StartPublishing(bool clearMessage = false) { publishing = true; Attach(); }
        public void StopPublishing() => publishing = false;

        public void PublishMessage(ITagInfo tagInfo, bool makeReadOnly = false)
        {
            if (tagInfo == null) throw new ArgumentNullException(nameof(tagInfo));
            LastPublished = tagInfo.Records?.FirstOrDefault()?.Message;
            if (makeReadOnly) tagInfo.IsWritable = false;
            OnMessagePublished?.Invoke(tagInfo);
        }

        public void ClearMessage(ITagInfo tagInfo)
        {
            tagInfo.Records = Array.Empty<NFCNdefRecord>();
            OnMessagePublished?.Invoke(tagInfo);
        }

        void Attach() { DeviceState.NfcTag -= TagHeld; DeviceState.NfcTag += TagHeld; }

        // A tag held to the phone: an NDEF text record holding the text, with an ID made from it.
        void TagHeld(string text)
        {
            // The leading 2 is an NDEF text status byte: its top bit is clear, so the text is
            // UTF-8, and its low bits give a language-code length of 2 for "en".
            // NFCUtils.GetMessage therefore skips 1 + 2 = 3 bytes and decodes the rest as the
            // text.
            var payload = new byte[] { 2, (byte)'e', (byte)'n' }.Concat(Encoding.UTF8.GetBytes(text ?? string.Empty)).ToArray();
            // The tag ID is the first 7 bytes of the text's SHA-1 hash, so holding the same text
            // again gives the same 14-character SerialNumber.
            var id = System.Security.Cryptography.SHA1.HashData(Encoding.UTF8.GetBytes(text ?? string.Empty)).Take(7).ToArray();
            var tag = new TagInfo(id) { Records = new[] { new NFCNdefRecord { TypeFormat = NFCNdefTypeFormat.WellKnown, MimeType = "text/plain", Payload = payload, LanguageCode = "en" } } };
            MainThread.Post(() =>
            {
                // A tag held while both publishing and listening goes only to OnTagDiscovered.
                if (publishing) OnTagDiscovered?.Invoke(tag, false);
                else if (listening) OnMessageReceived?.Invoke(tag);
            });
        }
    }
}
