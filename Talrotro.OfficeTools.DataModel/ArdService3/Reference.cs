namespace Talrotro.OfficeTools.DataModel.ArdService3 
{
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.Web.Services;
    
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    public enum ClientReplyStatusEnum {
        
        /// <remarks/>
        Success,
        
        /// <remarks/>
        ErrorWarning,
        
        /// <remarks/>
        ErrorFatal,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    public enum DisplayOrderEnum {
        
        /// <remarks/>
        Chronological,
        
        /// <remarks/>
        ReverseChronological,
        
        /// <remarks/>
        ComparativePeriods,
    }
    
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    public enum FilingStatusEnum {
        /// <remarks/>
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    public enum FilingStatusModeEnum {
        
        /// <remarks/>
        SingleColumn,
        
        /// <remarks/>
        CompareAllPeriods,
        
        /// <remarks/>
        CompareLatestPeriod,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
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
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Xml", "2.0.50727.1433")]
    [System.SerializableAttribute()]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="urn:talrotro.apiservices.ard")]
    public enum TemplateLevelEnum {
        
        /// <remarks/>
        TalrotroFundamentals,
        
        /// <remarks/>
        StandardLabels,
        
        /// <remarks/>
        AsReportedData,
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetReportDataV2CompletedEventHandler(object sender, GetReportDataV2CompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetReportDataV2CallCompletedEventHandler(object sender, GetReportDataV2CallCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetReportGenDataCompletedEventHandler(object sender, GetReportGenDataCompletedEventArgs e);

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Web.Services", "2.0.50727.1433")]
    public delegate void GetReportGenDataCallCompletedEventHandler(object sender, GetReportGenDataCallCompletedEventArgs e);
}
