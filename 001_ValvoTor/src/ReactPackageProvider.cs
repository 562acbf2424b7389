/*
 * Publishes the configuration calls to JavaScript as one native module. Setters read a single
 * string argument and call Config directly, returning nothing to JS. Getters and the read and
 * write calls go through Settle, which runs the call and settles a JS promise with its value or
 * its exception.
 */
using System;
using System.Threading.Tasks;
using Microsoft.ReactNative.Managed;
using Microsoft.ReactNative;

namespace ValvoTor
{
  public sealed class ReactPackageProvider : IReactPackageProvider
  {
    public void CreatePackage(IReactPackageBuilder packageBuilder)
    {
      CreateModules(packageBuilder);
    }

    internal void CreateModules(IReactPackageBuilder packageBuilder)
    {
      // The name "ValvoTor" is the name JS code uses to reach Config; each method is one of its
      // public calls.
      packageBuilder.AddModule(
                "ValvoTor",
                moduleBuilder =>
                {
                  moduleBuilder.AddMethod("readConfigAsync", MethodReturnType.Promise, (reader, writer, resolve, reject) =>
                  {
                    // The lambda returns JSValue.Null, so Settle handles calls with no result the
                    // same way as getters; JS receives null on success.
                    Settle(async () => { await Config.ReadConfigAsync(); return JSValue.Null; }, writer, resolve, reject);
                  });
                  moduleBuilder.AddMethod("writeConfigAsync", MethodReturnType.Promise, (reader, writer, resolve, reject) =>
                  {
                    Settle(async () => { await Config.WriteConfigAsync(); return JSValue.Null; }, writer, resolve, reject);
                  });
                  moduleBuilder.AddMethod("setCompatibilityVersion", MethodReturnType.Void, (reader, writer, resolve, reject) =>
                  {
                    // The first JS argument is read as a string; since the method is Void, nothing
                    // is sent back.
                    reader.ReadArgs(out string version);
                    Config.SetCompatibilityVersion(version);
                  });
                  moduleBuilder.AddMethod("getCompatibilityVersion", MethodReturnType.Promise, (reader, writer, resolve, reject) =>
                  {
                    // If the getter itself throws, the throw happens inside call(), within
                    // Settle's try, so it still rejects the promise.
                    Settle(() => Task.FromResult(Config.GetCompatibilityVersion()), writer, resolve, reject);
                  });
                  moduleBuilder.AddMethod("setCurrentVersion", MethodReturnType.Void, (reader, writer, resolve, reject) =>
                  {
                    reader.ReadArgs(out string version);
                    Config.SetCurrentVersion(version);
                  });
                  moduleBuilder.AddMethod("getCurrentVersion", MethodReturnType.Promise, (reader, writer, resolve, reject) =>
                  {
                    Settle(() => Task.FromResult(Config.GetCurrentVersion()), writer, resolve, reject);
                  });
                  moduleBuilder.AddMethod("setNotPending", MethodReturnType.Void, (reader, writer, resolve, reject) =>
                  {
                    Config.SetNotPending();
                  });
                  moduleBuilder.AddMethod("configExists", MethodReturnType.Promise, (reader, writer, resolve, reject) =>
                  {
                    Settle(() => Task.FromResult(Config.ConfigExists()), writer, resolve, reject);
                  });
                  // No module object is returned; every method only calls static members of
                  // Config.
                  return null;
                });
    }

    /// <summary>
    /// Settles the JS promise with the call's result, or rejects it with the call's error.
    /// </summary>
    private static async void Settle<T>(Func<Task<T>> call, IJSValueWriter writer, MethodResultCallback resolve, MethodResultCallback reject)
    {
      var promise = new ReactPromise<T>(writer, resolve, reject);
      try
      {
        // Because Settle is async void, it returns to the bridge at the first await and settles
        // the promise later. Catching every exception here keeps a failure from escaping the void
        // method.
        promise.Resolve(await call());
      }
      catch (Exception e)
      {
        promise.Reject(new ReactError { Exception = e });
      }
    }
  }
}
