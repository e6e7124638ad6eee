/*
 * Plain data classes with public get/set properties and no logic. BizFej and BizTet each carry one
 * record's values. Each class has an empty constructor, which leaves every property at its type
 * default. Each also has a positional constructor that copies its arguments into the properties.
 * Nothing here validates, computes or links values, so any relation between BizTet.bizfej and
 * BizFej.code is up to the callers.
 */
using System;

namespace navonline.syrorel.data
{
    public class BizFej
    {
        /// <summary>
        /// code is a plain int with no uniqueness or range enforced here, and an instance built
        /// with the empty constructor has 0.
        /// </summary>
        public int code { get; set; }
        public string biztip { get; set; }
        /// <summary>
        /// The date properties kelt through kiegyen are nullable, so they are null after the empty
        /// constructor, while the positional constructor always fills them from its non-nullable
        /// DateTime arguments.
        /// </summary>
        public Nullable<DateTime> kelt { get; set; }
        public Nullable<DateTime> teljdatum { get; set; }
        public Nullable<DateTime> fizhat { get; set; }
        public Nullable<DateTime> kiegyen { get; set; }
        public int mozgasnem { get; set; }

        public int partner { get; set; }
        public string partnernev { get; set; }
        public string megjegyzes { get; set; }
        public string irsz { get; set; }
        public string varos { get; set; }
        public string utca { get; set; }
        public string adoszam { get; set; }
        public string cegjszam { get; set; }
        public string bankszamla { get; set; }
        public string bizszam { get; set; }
        public decimal kedvezmeny { get; set; }
        /// <summary>
        /// nyomtatva and draft are bytes, not bools, so any value from 0 to 255 can be stored and
        /// nothing here limits them to 0 or 1, unlike tonav further down.
        /// </summary>
        public byte nyomtatva { get; set; }
        public byte draft { get; set; }
        public string machine { get; set; }
        public int fizmod { get; set; }
        public string fizmodtext { get; set; }
        public string biznev { get; set; }
        /// <summary>
        /// utsomod is a non-nullable DateTime, so when it is never assigned it holds
        /// DateTime.MinValue rather than null.
        /// </summary>
        public DateTime utsomod { get; set; }
        public string username { get; set; }
        public string kapcsbiz { get; set; }
        public int knext { get; set; }
        public string knextbiz { get; set; }
        public Nullable<DateTime> sdatum { get; set; }
        /// <summary>
        /// snext and sprev are nullable ints where null is distinct from 0, but the positional
        /// constructor never produces null for them.
        /// </summary>
        public Nullable<int> snext { get; set; }
        public Nullable<int> sprev { get; set; }
        public string snextbiz { get; set; }
        public string sprevbiz { get; set; }
        /// <summary>
        /// The decimal amounts default to 0, and no property here is derived from the others, so
        /// total is stored exactly as given.
        /// </summary>
        public decimal total { get; set; }
        public string arkat { get; set; }
        public decimal kiegyenlitve { get; set; }
        public decimal devarfolyam { get; set; }
        public decimal fizetendo { get; set; }
        public bool tonav { get; set; }
        public string navtranid { get; set; }
        public string navresponse { get; set; }
        public Nullable<int> modprevbiz { get; set; }
        public int vatstatus { get; set; }
        public string nullasafa { get; set; }

        /// <summary>
        /// Leaves strings null, numbers 0 and nullable values null, so callers fill the properties
        /// they need one by one, for example with an object initializer.
        /// </summary>
        public BizFej()
        {
        }

        /// <summary>
        /// Assigns each argument used in the body to the property of the same name without checks,
        /// so null strings and negative numbers are stored as passed.
        /// </summary>
        public BizFej(int code_, string biztip_, DateTime kelt_, DateTime teljdatum_, DateTime fizhat_, DateTime kiegyen_, int mozgasnem_, int partner_, string partnernev_, string megjegyzes_, string irsz_, string varos_, string utca_, string adoszam_, string cegjszam_, string bankszamla_, string bizszam_, decimal kedvezmeny_, byte nyomtatva_, byte draft_, string machine_, int fizmod_, string fizmodtext_, string biznev_, DateTime utsomod_, string username_, string kapcsbiz_, int knext_, string knextbiz_, DateTime sdatum_, int snext_, int sprev_, string snextbiz_, string sprevbiz_, int celraktar_, decimal total_, string arkat_, decimal kiegyenlitve_, string appuser_, int appuserid_, int turaszam_, string tombcode_, int uzletkoto_, DateTime szallhat_, byte rekeszkint_, byte ellenorizve_, string kulsoszall_, string kulsoszla_, byte locked_, DateTime unlocktime_, string turakod_, decimal devarfolyam_, decimal fizetendo_, byte edinetre_, byte edikuldve_, string edipkod_, bool tonav_, string navtranid_, string navresponse_, int modprevbiz_)
        {
            code = code_;
            biztip = biztip_;
            // The DateTime argument converts implicitly to Nullable<DateTime>, so kelt always has
            // a value after this constructor.
            kelt = kelt_;
            teljdatum = teljdatum_;
            fizhat = fizhat_;
            kiegyen = kiegyen_;
            mozgasnem = mozgasnem_;
            partner = partner_;
            partnernev = partnernev_;
            megjegyzes = megjegyzes_;
            irsz = irsz_;
            varos = varos_;
            utca = utca_;
            adoszam = adoszam_;
            cegjszam = cegjszam_;
            bankszamla = bankszamla_;
            bizszam = bizszam_;
            kedvezmeny = kedvezmeny_;

            nyomtatva = nyomtatva_;
            draft = draft_;
            machine = machine_;
            fizmod = fizmod_;
            fizmodtext = fizmodtext_;
            biznev = biznev_;
            utsomod = utsomod_;
            username = username_;

            kapcsbiz = kapcsbiz_;
            knext = knext_;
            knextbiz = knextbiz_;
            sdatum = sdatum_;
            snext = snext_;
            sprev = sprev_;
            snextbiz = snextbiz_;
            sprevbiz = sprevbiz_;

            total = total_;
            arkat = arkat_;
            kiegyenlitve = kiegyenlitve_;

            devarfolyam = devarfolyam_;
            fizetendo = fizetendo_;
            tonav = tonav_;
            navtranid = navtranid_;
            navresponse = navresponse_;
            // The int argument converts to Nullable<int>, so modprevbiz gets a value here, 0
            // included, and never null.
            modprevbiz = modprevbiz_;
        }
    }

    /// <summary>
    /// Holds one record of item-level values, and its bizfej is a plain int that this class does
    /// not tie to any BizFej instance.
    /// </summary>
    public class BizTet
    {
        public int code { get; set; }
        public int bizfej { get; set; }
        public int cikkcode { get; set; }
        public string cikkszam { get; set; }
        public string megnevezes { get; set; }
        /// <summary>
        /// mennyiseg, egysegar and afa are nullable decimals while kedvezmeny, eladar and ertek are
        /// not, and no property is computed from another, so ertek is stored as given.
        /// </summary>
        public Nullable<decimal> mennyiseg { get; set; }
        
        public string megyseg { get; set; }
        public Nullable<decimal> egysegar { get; set; }
        public decimal kedvezmeny { get; set; }
        public decimal eladar { get; set; }
        public Nullable<decimal> afa { get; set; }
        public decimal ertek { get; set; }

        public int raktar { get; set; }
        public decimal beszar { get; set; }
        public decimal karton { get; set; }
        public int garancia { get; set; }
        public string egyebinfo { get; set; }
        public string atorlokod { get; set; }

        public BizTet()
        {
        }

        /// <summary>
        /// Copies the arguments unchanged, and because mennyiseg_, egysegar_ and afa_ are plain
        /// decimals, the three nullable properties always hold values afterwards, so passing 0
        /// yields 0, not null.
        /// </summary>
        public BizTet(int code_, int bizfej_, int cikkcode_, string cikkszam_, string megnevezes_, decimal mennyiseg_, string megyseg_, decimal egysegar_, decimal kedvezmeny_, decimal eladar_, decimal afa_, decimal ertek_, int raktar_, decimal beszar_, decimal karton_, int garancia_, string egyebinfo_)
        {
            code = code_;
            bizfej = bizfej_;
            cikkcode = cikkcode_;
            cikkszam = cikkszam_;
            megnevezes = megnevezes_;
            mennyiseg = mennyiseg_;
            megyseg = megyseg_;
            egysegar = egysegar_;
            kedvezmeny = kedvezmeny_;
            eladar = eladar_;
            afa = afa_;
            ertek = ertek_;

            raktar = raktar_;
            beszar = beszar_;
            karton = karton_;
            garancia = garancia_;
            egyebinfo = egyebinfo_;
        }

    }
}
