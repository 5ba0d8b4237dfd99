namespace DCT.UpdateService
{
    [System.ServiceModel.ServiceContractAttribute(Namespace="http://www.welvovia.com", ConfigurationName="UpdateService.UpdateAgentSoap")]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public interface UpdateAgentSoap
    {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.welvovia.com/GetUpdateInfo", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SupportFileBase))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        UpdateInfo GetUpdateInfo(string vendor, string name, string brandID, string version);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.welvovia.com/GetServiceVersion", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SupportFileBase))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        int GetServiceVersion(InputData input);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://www.welvovia.com/GetPackageUpdateInfos", ReplyAction="*")]
        [System.ServiceModel.ServiceKnownTypeAttribute(typeof(SupportFileBase))]
        [System.ServiceModel.XmlSerializerFormatAttribute()]
        PackageUpdateInfo GetPackageUpdateInfos(InputData input);
    }
}
