// Stand-ins for the seventeen other packages the app links (AutolinkedNativeModules.g.cs): nothing
// in this project calls their modules, so each provider registers nothing.
using Microsoft.ReactNative;

namespace RNSentry { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeAsyncStorage { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace DateTimePicker { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeNetInfo { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace progress_view { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativePicker { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeBlobUtil { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeCameraCPP { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace RNDeviceInfoCPP { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace RNFSvnext { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeI18N { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace RNLocalize { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace RCTPdf { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeRestart { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeShare { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace react_native_sqlcipher_storage { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
namespace ReactNativeWebView { public sealed class ReactPackageProvider : IReactPackageProvider { public void CreatePackage(IReactPackageBuilder packageBuilder) { } } }
