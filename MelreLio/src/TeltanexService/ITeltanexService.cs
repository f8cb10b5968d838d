namespace MelreLio.TeltanexService {
    
    
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    [System.ServiceModel.ServiceContractAttribute(ConfigurationName="TeltanexService.ITeltanexService")]
    public interface ITeltanexService {
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SystemDetails", ReplyAction="http://tempuri.org/ITeltanexService/SystemDetailsResponse")]
        EvlaTor.TeltanexService.CompositeType SystemDetails(EvlaTor.TeltanexService.CompositeType ct);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SystemDetails", ReplyAction="http://tempuri.org/ITeltanexService/SystemDetailsResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.CompositeType> SystemDetailsAsync(EvlaTor.TeltanexService.CompositeType ct);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/License", ReplyAction="http://tempuri.org/ITeltanexService/LicenseResponse")]
        EvlaTor.TeltanexService.LicenseType License(EvlaTor.TeltanexService.LicenseType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/License", ReplyAction="http://tempuri.org/ITeltanexService/LicenseResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.LicenseType> LicenseAsync(EvlaTor.TeltanexService.LicenseType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/ServerTime", ReplyAction="http://tempuri.org/ITeltanexService/ServerTimeResponse")]
        System.DateTime ServerTime();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/ServerTime", ReplyAction="http://tempuri.org/ITeltanexService/ServerTimeResponse")]
        System.Threading.Tasks.Task<System.DateTime> ServerTimeAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SelectLicense", ReplyAction="http://tempuri.org/ITeltanexService/SelectLicenseResponse")]
        EvlaTor.TeltanexService.LicenseType SelectLicense(EvlaTor.TeltanexService.LicenseType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SelectLicense", ReplyAction="http://tempuri.org/ITeltanexService/SelectLicenseResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.LicenseType> SelectLicenseAsync(EvlaTor.TeltanexService.LicenseType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SelectLicenseByGuid", ReplyAction="http://tempuri.org/ITeltanexService/SelectLicenseByGuidResponse")]
        EvlaTor.TeltanexService.LicenseType SelectLicenseByGuid(EvlaTor.TeltanexService.LicenseType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SelectLicenseByGuid", ReplyAction="http://tempuri.org/ITeltanexService/SelectLicenseByGuidResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.LicenseType> SelectLicenseByGuidAsync(EvlaTor.TeltanexService.LicenseType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SelectProductByGuid", ReplyAction="http://tempuri.org/ITeltanexService/SelectProductByGuidResponse")]
        EvlaTor.TeltanexService.ProductType SelectProductByGuid(EvlaTor.TeltanexService.ProductType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/SelectProductByGuid", ReplyAction="http://tempuri.org/ITeltanexService/SelectProductByGuidResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.ProductType> SelectProductByGuidAsync(EvlaTor.TeltanexService.ProductType lt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/GetIP", ReplyAction="http://tempuri.org/ITeltanexService/GetIPResponse")]
        string GetIP();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/GetIP", ReplyAction="http://tempuri.org/ITeltanexService/GetIPResponse")]
        System.Threading.Tasks.Task<string> GetIPAsync();
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/Registration", ReplyAction="http://tempuri.org/ITeltanexService/RegistrationResponse")]
        EvlaTor.TeltanexService.RegistrationType Registration(EvlaTor.TeltanexService.RegistrationType rt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/Registration", ReplyAction="http://tempuri.org/ITeltanexService/RegistrationResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.RegistrationType> RegistrationAsync(EvlaTor.TeltanexService.RegistrationType rt);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/ConfirmCode", ReplyAction="http://tempuri.org/ITeltanexService/ConfirmCodeResponse")]
        EvlaTor.TeltanexService.ConfirmCodeType ConfirmCode(EvlaTor.TeltanexService.ConfirmCodeType cc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/ConfirmCode", ReplyAction="http://tempuri.org/ITeltanexService/ConfirmCodeResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.ConfirmCodeType> ConfirmCodeAsync(EvlaTor.TeltanexService.ConfirmCodeType cc);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/GetProduct", ReplyAction="http://tempuri.org/ITeltanexService/GetProductResponse")]
        EvlaTor.TeltanexService.ProductType[] GetProduct(int categoryId);
        
        [System.ServiceModel.OperationContractAttribute(Action="http://tempuri.org/ITeltanexService/GetProduct", ReplyAction="http://tempuri.org/ITeltanexService/GetProductResponse")]
        System.Threading.Tasks.Task<EvlaTor.TeltanexService.ProductType[]> GetProductAsync(int categoryId);
    }
}
