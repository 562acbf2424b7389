/*
 * Stores, reads and deletes one user name and password per service name in the Windows
 * PasswordVault for React Native JavaScript. Each service name is a vault resource, and getService
 * falls back to the app package name when it is null or empty, so calls that pass no service share
 * one slot. Saving clears the resource before adding, and reading or deleting requires exactly one
 * credential there. The internet-credential methods forward their server argument as the service,
 * so both families share entries.
 */
using System;
using System.Collections.Generic;
using Microsoft.ReactNative.Managed;
using Windows.ApplicationModel;
using Windows.Security.Credentials;

namespace EVDERIA
{
    [ReactModule("RNKeychainManager")]
    sealed class KeyChainModule
    {
        private PasswordVault mVault;

        public KeyChainModule()
        {
            mVault = new PasswordVault();
        }

        string getService(string service) {

            if (!string.IsNullOrEmpty(service)) {
                return service;
            }

            return Package.Current.Id.Name;
        }

        [ReactMethod]
        public void setGenericPasswordForOptions(string service, string username, string password, string minimumSecurityLevel, IReactPromise<bool> promise)
        {
            try {
                var newEntry = new PasswordCredential(
                        getService(service),
                        username,
                        password);

                // A credential is stored under the pair of resource and user name, so the one held
                // for this resource under another user name is removed first.
                foreach (var oldEntry in mVault.FindAllByResource(getService(service)))
                {
                    mVault.Remove(oldEntry);
                }
                // Add runs only after the removals, so if Add throws, the resource is left empty
                // and the promise is rejected.
                mVault.Add(newEntry);

                promise.Resolve(true);
            } catch (Exception exception) {
                promise.Reject(new ReactError { Exception = exception });
            }
        }

        [ReactMethod]
        public void getGenericPasswordForOptions(string service, IReactPromise<JSValue> promise) {

            try {

                IReadOnlyList<PasswordCredential> retrievedCredList = mVault.FindAllByResource(getService(service));

                // Reading requires exactly one credential under the resource, and any other count
                // goes to the rejection below.
                if (retrievedCredList.Count != 1) {
                    throw new Exception("Too many creds in this service");
                }

                var cred = retrievedCredList[0];
                // Credentials returned by FindAllByResource carry no password until
                // RetrievePassword fills it in, so this call must come before Password is read.
                cred.RetrievePassword();


                promise.Resolve(new JSValue(new Dictionary<string, JSValue>() {
                                { "username", cred.UserName},
                                { "password",  cred.Password}
                            }));


            }catch(Exception exception) {
                // The fixed Message is sent alongside the underlying exception, so the cause still
                // reaches JavaScript.
                promise.Reject(new ReactError
                {
                    Message = "ERNKeychainManager Can't get generic password",
                    Exception = exception
                });
            }

        }

        [ReactMethod]
        public void resetGenericPasswordForOptions(string service, IReactPromise<bool> promise)
        {
            try
            {
                IReadOnlyList<PasswordCredential> retrievedCredList = mVault.FindAllByResource(getService(service));

                if (retrievedCredList.Count != 1)
                {
                    throw new Exception("Too many creds in this service");
                }


                // Only the single matched credential is removed. When the count is not one,
                // nothing is deleted.
                mVault.Remove(retrievedCredList[0]);
                promise.Resolve(true);
            }
            catch (Exception exception)
            {
                promise.Reject(new ReactError { Exception = exception });
            }

        }

        /// <summary>
        /// Passes server as the service, so an internet credential and a generic password with the
        /// same name are the same vault entry.
        /// </summary>
        [ReactMethod]
        public void setInternetCredentialsForServer(string server, string username, string password, string minimumSecurityLevel, IReactPromise<bool> promise)
        {
            setGenericPasswordForOptions(server, username, password, minimumSecurityLevel, promise);
        }

        [ReactMethod]
        public void getInternetCredentialsForServer(string server, IReactPromise<JSValue> promise) {
            getGenericPasswordForOptions(server, promise);
        }

        [ReactMethod]
        public void resetInternetCredentialsForServer(string server, IReactPromise<bool> promise)
        {
            resetGenericPasswordForOptions(server, promise);
        }

        void notImplemented<T>(IReactPromise<T> promise)
        {
            promise.Reject(new ReactError
            {
                Message = "Not Implemented"
            });
        }
    }
}
