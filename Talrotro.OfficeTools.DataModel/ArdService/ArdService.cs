namespace Talrotro.OfficeTools.DataModel.ArdService
{
    using System.CodeDom.Compiler;
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    public enum CalendarTypeEnum {
        
        /// <remarks/>
        Fiscal,
        
        /// <remarks/>
        Calendar,
        
        /// <remarks/>
        Actual,
    }
    
    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public enum ClientReplyStatusEnum {
        
        /// <remarks/>
        Success,
        
        /// <remarks/>
        ErrorWarning,
        
        /// <remarks/>
        ErrorFatal,
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public enum ConsolidationLevelEnum {
        
        /// <remarks/>
        Parent,
        
        /// <remarks/>
        Consolidated,
        
        /// <remarks/>
        Default,
        
        /// <remarks/>
        [System.Xml.Serialization.XmlEnumAttribute("N/A")]
        NA,
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public enum DisplayOrderEnum {
        
        /// <remarks/>
        Chronological,
        
        /// <remarks/>
        ReverseChronological,
        
        /// <remarks/>
        ComparativePeriods,
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public enum FilingStatusEnum {
        Preliminary,
        
        /// <remarks/>
        Original,
        
        /// <remarks/>
        Reclassified,
        
        /// <remarks/>
        Restated,
        
        /// <remarks/>
        MostRecent,
        
        /// <remarks/>
        All,
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public enum FilingStatusModeEnum
    {
        /// <remarks/>
        SingleColumn,
        
        /// <remarks/>
        CompareAllPeriods,
        
        /// <remarks/>
        CompareLatestPeriod,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetMetadataV2CallCompletedEventHandler(object sender, GetMetadataV2CallCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetMetadataV2CompletedEventHandler(object sender, GetMetadataV2CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetReportDataV2CallCompletedEventHandler(object sender, GetReportDataV2CallCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public delegate void GetReportDataV2CompletedEventHandler(object sender, GetReportDataV2CompletedEventArgs e);

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public enum PeriodicityEnum {
        
        /// <remarks/>
        Daily,
        
        /// <remarks/>
        Weekly,
        
        /// <remarks/>
        Monthly,
        
        /// <remarks/>
        Quarterly,
        
        /// <remarks/>
        SemiAnnually,
        
        /// <remarks/>
        CumulativeQuarterly,
        
        /// <remarks/>
        Annually,
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("wsdl", "2.0.50727.42")]
    public enum TemplateLevelEnum {
        
        /// <remarks/>
        TalrotroFundamentals,
        
        /// <remarks/>
        StandardLabels,
        
        /// <remarks/>
        AsReportedData,
    }
}
