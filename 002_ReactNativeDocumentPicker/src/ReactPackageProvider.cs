/*
 * Registers a native module named RNDocumentPicker with the React Native package builder, exposing
 * pick and pickDirectory to JavaScript as promise-returning methods backed by one
 * RCTDocumentPickerModule.
 */
using Microsoft.ReactNative.Managed;
using RNDocumentPicker;
using Microsoft.ReactNative;

namespace ReactNativeDocumentPicker
{
  public sealed class ReactPackageProvider : IReactPackageProvider
  {
    public void CreatePackage(IReactPackageBuilder packageBuilder)
    {
      this.CreatePackageImplementation(packageBuilder);
    }

    private void CreatePackageImplementation(IReactPackageBuilder packageBuilder)
    {
      CreateModules(packageBuilder);
    }


    internal void CreateModules(IReactPackageBuilder packageBuilder)
    {
      packageBuilder.AddModule(
                "RNDocumentPicker",
                moduleBuilder =>
                {
                  // Both method lambdas capture this same instance, so pick and pickDirectory act
                  // on one object.
                  RCTDocumentPickerModule module = new RCTDocumentPickerModule();
                  moduleBuilder.AddMethod("pick", MethodReturnType.Promise, (reader, writer, resolve, reject) =>
                  {
                    // The single JS argument is read as an untyped JSValue and passed unchanged to
                    // Pick.
                    reader.ReadArgs(out JSValue options);
                    // The task's outcome reaches the JS promise through the writer, resolve and
                    // reject callbacks.
                    module.Pick(options).ContinueWith(writer, resolve, reject);
                  });
                  moduleBuilder.AddMethod("pickDirectory", MethodReturnType.Promise, (reader, writer, resolve, reject) =>
                  {
                    // No arguments are read from JS, so the reader goes unused.
                    module.PickDirectory().ContinueWith(writer, resolve, reject);
                  });
                  return module;
                });

    }
  }
}
