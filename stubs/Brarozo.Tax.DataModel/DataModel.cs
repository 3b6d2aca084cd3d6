// Stand-in for the suite's personal-tax data model (Brarozo.IsolTypes, Brarozo.Model and the
// Brarozo.Tax.OnlineTaxCalc.Wrappers of the online tax calculation), an outside product.
// It answers from a plain XML store of clients' tax years, located by the BRAROZO_TAX_DATA setting:
//   <TaxData><Client id="1001"><TaxYear year="2023"><UKPropertyResidentialFinanceCosts>2400</...></TaxYear></Client></TaxData>
// and writes debug exports under the BRAROZO_TAX_DEBUG_DIR setting (default: the temp folder).
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Brarozo.IsolTypes;
using Brarozo.Model;

namespace Brarozo.IsolTypes
{
    /// <summary>The kind of practice object a reference points at.</summary>
    public enum PMCORef
    {
        Client = 1
    }

    /// <summary>A reference to a practice object by kind and id.</summary>
    public sealed class PMCOIntRef
    {
        /// <summary>Creates a reference.</summary>
        public PMCOIntRef(PMCORef kind, int id)
        {
            Kind = kind;
            Id = id;
        }

        /// <summary>The kind of object.</summary>
        public PMCORef Kind { get; }

        /// <summary>The object's id.</summary>
        public int Id { get; }
    }
}

namespace Brarozo.Model
{
    /// <summary>The data model: the clients' tax years read from the data store.</summary>
    public sealed class BrarozoDataModel
    {
        private static BrarozoDataModel instance;

        private readonly XDocument store;

        private BrarozoDataModel(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                throw new InvalidOperationException("The BRAROZO_TAX_DATA setting does not name the tax data file.");
            }
            store = XDocument.Load(path);
        }

        /// <summary>The model, read from the store on first use.</summary>
        public static BrarozoDataModel Instance => instance ?? (instance = new BrarozoDataModel(Environment.GetEnvironmentVariable("BRAROZO_TAX_DATA")));

        /// <summary>Drops the model, so the next use reads the store again.</summary>
        public static void Reset()
        {
            instance = null;
        }

        /// <summary>The data of one client's tax year, or null when the store has none.</summary>
        public XElement GetTaxYear(PMCOIntRef client, int taxYear)
        {
            return store.Root.Elements("Client").Where(c => (int)c.Attribute("id") == client.Id)
                .Elements("TaxYear").FirstOrDefault(y => (int)y.Attribute("year") == taxYear);
        }
    }
}

namespace Brarozo.Tax.OnlineTaxCalc.Wrappers
{
    /// <summary>One section of a client's tax year, named after the wrapper class.</summary>
    public abstract class TaxYearSection
    {
        private readonly PMCOIntRef client;
        private readonly int taxYear;

        /// <summary>Creates the section of a client's tax year.</summary>
        protected TaxYearSection(PMCOIntRef client, int taxYear)
        {
            this.client = client;
            this.taxYear = taxYear;
        }

        /// <summary>True when the tax year holds a non-empty entry of this section.</summary>
        public bool HasData()
        {
            XElement section = BrarozoDataModel.Instance.GetTaxYear(client, taxYear)?.Element(GetType().Name);
            return section != null && !string.IsNullOrWhiteSpace(section.Value);
        }
    }

    /// <summary>Finance costs of residential foreign property.</summary>
    public sealed class ForeignPropertyResidentialFinanceCosts : TaxYearSection
    {
        /// <summary>Creates the section.</summary>
        public ForeignPropertyResidentialFinanceCosts(PMCOIntRef client, int taxYear) : base(client, taxYear)
        {
        }
    }

    /// <summary>Residential finance costs from partnerships.</summary>
    public sealed class ResidentialFinanceCostsPartnerships : TaxYearSection
    {
        /// <summary>Creates the section.</summary>
        public ResidentialFinanceCostsPartnerships(PMCOIntRef client, int taxYear) : base(client, taxYear)
        {
        }
    }

    /// <summary>Residential property income and costs.</summary>
    public sealed class ResidentialIncomeAndCostsData : TaxYearSection
    {
        /// <summary>Creates the section.</summary>
        public ResidentialIncomeAndCostsData(PMCOIntRef client, int taxYear) : base(client, taxYear)
        {
        }
    }

    /// <summary>Finance costs of residential UK property.</summary>
    public sealed class UKPropertyResidentialFinanceCosts : TaxYearSection
    {
        /// <summary>Creates the section.</summary>
        public UKPropertyResidentialFinanceCosts(PMCOIntRef client, int taxYear) : base(client, taxYear)
        {
        }
    }

    /// <summary>Foreign tax credit relief claims on capital gains.</summary>
    public sealed class ForeignTaxCreditReliefCGTClaims : TaxYearSection
    {
        /// <summary>Creates the section.</summary>
        public ForeignTaxCreditReliefCGTClaims(PMCOIntRef client, int taxYear) : base(client, taxYear)
        {
        }
    }

    /// <summary>Saves a tax calculation's JSON for debugging.</summary>
    public sealed class JSONDebugService
    {
        /// <summary>Creates the service for a client's tax year.</summary>
        public JSONDebugService(PMCOIntRef client, int taxYear)
        {
            string folder = Environment.GetEnvironmentVariable("BRAROZO_TAX_DEBUG_DIR");
            folder = string.IsNullOrEmpty(folder) ? Path.Combine(Path.GetTempPath(), "Brarozo", "TaxCalcDebug") : folder;
            FilePath = Path.Combine(folder, "TaxCalc_" + client.Id + "_" + taxYear + ".json");
        }

        /// <summary>The file the JSON goes to.</summary>
        public string FilePath { get; }

        /// <summary>Writes the JSON to <see cref="FilePath"/> and returns that path.</summary>
        public string SaveJsonToDisk(string json)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, json);
            return FilePath;
        }
    }
}
