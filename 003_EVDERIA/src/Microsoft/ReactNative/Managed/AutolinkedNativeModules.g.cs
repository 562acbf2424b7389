namespace Microsoft.ReactNative.Managed
{
    internal static class AutolinkedNativeModules
    {
        internal static void RegisterAutolinkedNativeModulePackages(System.Collections.Generic.IList<Microsoft.ReactNative.IReactPackageProvider> packageProviders)
        {
            packageProviders.Add(new ValvoTor.ReactPackageProvider());
            packageProviders.Add(new RNSentry.ReactPackageProvider());
            packageProviders.Add(new ReactNativeAsyncStorage.ReactPackageProvider());
            packageProviders.Add(new DateTimePicker.ReactPackageProvider());
            packageProviders.Add(new ReactNativeNetInfo.ReactPackageProvider());
            packageProviders.Add(new progress_view.ReactPackageProvider());
            packageProviders.Add(new ReactNativePicker.ReactPackageProvider());
            packageProviders.Add(new ReactNativeBlobUtil.ReactPackageProvider());
            packageProviders.Add(new ReactNativeCameraCPP.ReactPackageProvider());
            packageProviders.Add(new RNDeviceInfoCPP.ReactPackageProvider());
            packageProviders.Add(new ReactNativeDocumentPicker.ReactPackageProvider());
            packageProviders.Add(new RNFSvnext.ReactPackageProvider());
            packageProviders.Add(new ReactNativeI18N.ReactPackageProvider());
            packageProviders.Add(new RNLocalize.ReactPackageProvider());
            packageProviders.Add(new RCTPdf.ReactPackageProvider());
            packageProviders.Add(new ReactNativeRestart.ReactPackageProvider());
            packageProviders.Add(new ReactNativeShare.ReactPackageProvider());
            packageProviders.Add(new react_native_sqlcipher_storage.ReactPackageProvider());
            packageProviders.Add(new ReactNativeWebView.ReactPackageProvider());
        }
    }
}
