/*
 * Plain settable data holder for a gate record, with a disabled flag and a certificate serial but
 * no behaviour.
 */
namespace CrsWeb.Services.CRS.SOAP {
    public class GateInfo {
        public int Id { get; set; }
        public string Name { get; set; }
        public string Email { get; set; }
        public string Gate { get; set; }
        public bool Disabled { get; set; }
        public string CertSerial { get; set; }
    }
}
