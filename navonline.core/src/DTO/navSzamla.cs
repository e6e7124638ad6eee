using System;
using System.Collections.Generic;

namespace navonline.DTO
{
    /// <summary>
    /// Vevő áfa státusza; the values are the partner table's vatstatus.
    /// </summary>
    public enum CustomerVatStatusEnum
    {
        DOMESTIC = 0,
        OTHER = 1,
        PRIVATE_PERSON = 2
    }

    /// <summary>
    /// Eladó vagy vevő adatai
    /// </summary>
    public class navPartner
    {
        public string Nev { get; set; }
        public string Adoszam { get; set; }
        public string Bankszamlaszam { get; set; }
        public string Iranyitoszam { get; set; }
        public string Varos { get; set; }
        public string Utca { get; set; }
        public CustomerVatStatusEnum CustomerVatStatus { get; set; }
    }

    /// <summary>
    /// Számla tétel
    /// </summary>
    public class navTetel
    {
        public string Cikknev { get; set; }
        public decimal Mennyiseg { get; set; }
        public string MEgyseg { get; set; }
        public decimal Egysegar { get; set; }
        /// <summary>
        /// Áfa kulcs százalékban, 0 esetén adómentes tétel
        /// </summary>
        public int Afa { get; set; }
        /// <summary>
        /// Adómentesség jogcíme (vatExemption case) a 0 %-os tételnél
        /// </summary>
        public string atorlokod { get; set; }
    }

    /// <summary>
    /// A NAV felé küldendő számla adatai
    /// </summary>
    public class navSzamla
    {
        public navPartner Elado { get; } = new navPartner();
        public navPartner Vevo { get; } = new navPartner();
        public List<navTetel> Tetelek { get; } = new List<navTetel>();
        public string Szamlaszam { get; set; }
        public DateTime Kelt { get; set; }
        public DateTime Teljesites { get; set; }
        public string Devizanem { get; set; }
        public decimal Arfolyam { get; set; }
        public string NullasAfaIndoklas { get; set; }
        /// <summary>
        /// Sztornó számla, az eredeti számlára hivatkozik
        /// </summary>
        public bool Storno { get; set; }
        /// <summary>
        /// Módosító számla, az eredeti számlára hivatkozik
        /// </summary>
        public bool Modosito { get; set; }
        public string EredetiSzamlaszam { get; set; }
        public DateTime EredetiKelt { get; set; }
        /// <summary>
        /// Az eredeti számla tételeinek száma, a módosító tételek sorszáma ez után folytatódik
        /// </summary>
        public int EredetiTetelSzam { get; set; }
    }
}
