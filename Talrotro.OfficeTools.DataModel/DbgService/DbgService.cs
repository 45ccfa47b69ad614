namespace Talrotro.OfficeTools.DataModel.DbgService
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ClientReplyStatusEnum
    {

        /// <remarks/>
        Success,

        /// <remarks/>
        ErrorWarning,

        /// <remarks/>
        ErrorFatal,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum DerivativesSub
    {

        /// <remarks/>
        Options,

        /// <remarks/>
        Swaps,

        /// <remarks/>
        Arbitrage,

        /// <remarks/>
        Other,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum EquitySub
    {
        /// <remarks/>
        Fundamentals,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Portfolios/Funds")]
        PortfoliosFunds,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Individual Companies")]
        IndividualCompanies,

        /// <remarks/>
        Recommendations,

        /// <remarks/>
        Arbitrage,

        /// <remarks/>
        Technicals,

        /// <remarks/>
        Execution,

        /// <remarks/>
        Other,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum Fixed_IncomeSub
    {

        /// <remarks/>
        Govt,

        /// <remarks/>
        Corp,

        /// <remarks/>
        Mortgage,

        /// <remarks/>
        Other,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum Futures_CommoditySub
    {

        /// <remarks/>
        Financials,

        /// <remarks/>
        Energy,

        /// <remarks/>
        Metals,

        /// <remarks/>
        Agriculture,

        /// <remarks/>
        Arbitrage,

        /// <remarks/>
        Other,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum ModelType
    {

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Monitors / Trade Tools / Positions")]
        MonitorsTradeToolsPositions,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("BBG Function for Multiple Securities")]
        BBGFunctionforMultipleSecurities,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Custom Views / Reports")]
        CustomViewsReports,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Regulatory / Compliance")]
        RegulatoryCompliance,

        /// <remarks/>
        Other,

        /// <summary>A template of the template metadata service, which gives no model type.</summary>
        NotApplicable,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    public enum PlayerType
    {

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Sales&Trading / HedgeFund")]
        SalesTradingHedgeFund,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Portfolio Manager / Pension Fund")]
        PortfolioManagerPensionFund,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Fundamental Analyst")]
        FundamentalAnalyst,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Technical Analyst")]
        TechnicalAnalyst,

        /// <remarks/>
        Economist,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Investment Bank / Sell Side")]
        InvestmentBankSellSide,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Risk Manager / Middle Office / Product Control")]
        RiskManagerMiddleOfficeProductControl,

        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("Regulator / Compliance Officer")]
        RegulatorComplianceOfficer,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true)]
    public enum TemplateType
    {

        /// <remarks/>
        xls,

        /// <remarks/>
        doc,

        /// <remarks/>
        htm,

        /// <remarks/>
        dat,
    }

}
