// Stands in for the UAParser.FormFactor package (not served): IUAParser, Parser.GetDefault() and
// Parse(ua).Device.FormFactor. Parsing is handed on to the served UAParser package; only the form
// factor is worked out here, from the parsed device and operating system.
using UAParser.FormFactor.Models;

namespace UAParser.FormFactor
{
    public interface IUAParser
    {
        ClientInfo Parse(string uaString);
        global::UAParser.UserAgent ParseUserAgent(string uaString);
        global::UAParser.OS ParseOS(string uaString);
    }

    public class Parser : IUAParser
    {
        private readonly global::UAParser.Parser _parser;

        private Parser(global::UAParser.Parser parser)
        {
            _parser = parser;
        }

        public static Parser GetDefault() => new(global::UAParser.Parser.GetDefault());

        public ClientInfo Parse(string uaString)
        {
            var info = _parser.Parse(uaString ?? string.Empty);
            return new ClientInfo(uaString, info.UA, info.OS, new Device(info.Device, FormFactorOf(uaString ?? string.Empty, info)));
        }

        public global::UAParser.UserAgent ParseUserAgent(string uaString) => _parser.ParseUserAgent(uaString ?? string.Empty);

        public global::UAParser.OS ParseOS(string uaString) => _parser.ParseOS(uaString ?? string.Empty);

        // Tablets: iPad, Kindle or a device named tablet, and Android without "Mobile" in the string;
        // phones: iOS, Android and other mobile strings; anything else is a desktop.
        private static DeviceFormFactor FormFactorOf(string ua, global::UAParser.ClientInfo info)
        {
            var family = info.Device.Family ?? string.Empty;
            var os = info.OS.Family ?? string.Empty;
            bool mobile = ua.Contains("Mobile", StringComparison.OrdinalIgnoreCase);
            if (family.Contains("iPad", StringComparison.OrdinalIgnoreCase) || family.Contains("Kindle", StringComparison.OrdinalIgnoreCase) ||
                family.Contains("Tablet", StringComparison.OrdinalIgnoreCase) || ua.Contains("Tablet", StringComparison.OrdinalIgnoreCase) ||
                (os == "Android" && !mobile))
            {
                return DeviceFormFactor.Tablet;
            }
            if (os is "iOS" or "Android" or "Windows Phone" || mobile || ua.Contains("Opera Mini", StringComparison.OrdinalIgnoreCase))
            {
                return DeviceFormFactor.Mobile;
            }
            return DeviceFormFactor.Desktop;
        }
    }

    public class ClientInfo
    {
        public string String { get; }
        public global::UAParser.UserAgent UserAgent { get; }
        public global::UAParser.OS OS { get; }
        public Device Device { get; }

        public ClientInfo(string uaString, global::UAParser.UserAgent userAgent, global::UAParser.OS os, Device device)
        {
            String = uaString;
            UserAgent = userAgent;
            OS = os;
            Device = device;
        }

        public override string ToString() => $"{OS} {Device} {UserAgent}";
    }

    public class Device
    {
        public string Family { get; }
        public string Brand { get; }
        public string Model { get; }
        public bool IsSpider { get; }
        public DeviceFormFactor FormFactor { get; }

        public Device(global::UAParser.Device device, DeviceFormFactor formFactor)
        {
            Family = device.Family;
            Brand = device.Brand;
            Model = device.Model;
            IsSpider = device.IsSpider;
            FormFactor = formFactor;
        }

        public override string ToString() => $"{Family} ({FormFactor})";
    }
}

namespace UAParser.FormFactor.Models
{
    public enum DeviceFormFactor
    {
        Desktop,
        Mobile,
        Tablet
    }
}
