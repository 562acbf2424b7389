/*
 * Registers this app's native view managers, native modules and value converters with React Native
 * for Windows whenever the framework asks the provider for its package. CreatePackage hands the
 * builder to CreatePackageImplementation, which adds the view managers, then the modules, then
 * installs reader and writer delegates for Notification and ScheduledNotification. Each module
 * factory creates one module instance, binds JS-visible method names to wrappers that decode the
 * argument list with ReadArgs, and routes results back through resolve, reject or a ReactPromise.
 * The converters are written to static generic fields, so every reader of those two types in the
 * process uses them, not just this package.
 */
namespace EVDERIA
{
    /// <summary>
    /// Holds no fields, so each CreatePackage call registers the same set of names and factories
    /// again on whatever builder it receives.
    /// </summary>
    public sealed class ReactPackageProvider : Microsoft.ReactNative.IReactPackageProvider
    {
        /// <summary>
        /// Entry point the framework calls through IReactPackageProvider; all work is forwarded so
        /// the interface method stays a thin shell.
        /// </summary>
        public void CreatePackage(Microsoft.ReactNative.IReactPackageBuilder packageBuilder)
        {
            this.CreatePackageImplementation(packageBuilder);
        }

        /// <summary>
        /// Registration only stores lambdas on the builder, and no JS argument is decoded during
        /// this call, so installing the converters last still puts them in place before any method
        /// wrapper reads a Notification or ScheduledNotification.
        /// </summary>
        private void CreatePackageImplementation(Microsoft.ReactNative.IReactPackageBuilder packageBuilder)
        {
            this.CreateViewManagers(packageBuilder);
            this.CreateModules(packageBuilder);
            this.CreateSerializers();
        }

        /// <summary>
        /// Each AddViewManager pairs a name with a factory lambda, and the lambda builds a fresh
        /// manager every time the framework invokes it. The string is what the JS side looks up, so
        /// renaming either side alone breaks the lookup.
        /// </summary>
        internal void CreateViewManagers(Microsoft.ReactNative.IReactPackageBuilder packageBuilder)
        {
            // "SignatureCapture" is both the registered name and the class name. The map managers
            // below use names that match their class names in the EVDERIA.Maps namespace.
            packageBuilder.AddViewManager("SignatureCapture", () =>
                {
                    return new SignatureCapture();
                }
            );
            packageBuilder.AddViewManager("PullToRefreshManager", () =>
                {
                    return new PullToRefreshManager();
                }
            );
            // Unlike the five managers after it, MapManager carries no Maps prefix, so with no
            // using directives here it resolves from the EVDERIA namespace or the global one.
            packageBuilder.AddViewManager("MapManager", () =>
                {
                    return new MapManager();
                }
            );
            packageBuilder.AddViewManager("CalloutManager", () =>
                {
                    return new EVDERIA.Maps.CalloutManager();
                }
            );
            packageBuilder.AddViewManager("PolygonManager", () =>
                {
                    return new EVDERIA.Maps.PolygonManager();
                }
            );
            packageBuilder.AddViewManager("PolylineManager", () =>
                {
                    return new EVDERIA.Maps.PolylineManager();
                }
            );
            packageBuilder.AddViewManager("MapMarkerManager", () =>
                {
                    return new EVDERIA.Maps.MapMarkerManager();
                }
            );
            packageBuilder.AddViewManager("MapViewManager", () =>
                {
                    return new EVDERIA.Maps.MapViewManager();
                }
            );
        }

        /// <summary>
        /// Every AddModule call supplies a JS module name and a factory that creates the module,
        /// binds its methods to that one instance, and returns it. The MethodReturnType decides how
        /// a result reaches JS: Void wrappers never touch resolve or reject, Callback uses resolve
        /// only, TwoCallbacks pairs a success and a failure callback with resolve and reject, and
        /// Promise wraps all three in a ReactPromise that the module settles itself.
        /// </summary>
        internal void CreateModules(Microsoft.ReactNative.IReactPackageBuilder packageBuilder)
        {
            // The module instance captured below is shared by every call of launchImageLibrary on
            // this module object.
            packageBuilder.AddModule("ImagePickerManager", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new ImagePickerManager();
                    // Registered as a single callback, so only resolve is wired; this wrapper
                    // gives the module no way to reach reject.
                    moduleBuilder.AddMethod("launchImageLibrary", Microsoft.ReactNative.MethodReturnType.Callback, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            Microsoft.ReactNative.Managed.JSValue value0;
                            // ReadArgs reads the JS argument array positionally; here the first
                            // argument is kept as a raw JSValue and handed to the module
                            // undecoded.
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<Microsoft.ReactNative.Managed.JSValue>(reader, out value0);
                            // The module receives a delegate rather than the raw callbacks, and
                            // each time it invokes that delegate the JSValueObject is written as a
                            // one-element argument list and sent through resolve.
                            module.launchImageLibrary(value0, (Microsoft.ReactNative.Managed.JSValueObject value) =>
                                {
                                    resolve.Invoke(Microsoft.ReactNative.Managed.JSValueWriter.WriteArgs<Microsoft.ReactNative.Managed.JSValueObject>(writer, value));
                                }
                            );
                        }
                    );
                    return module;
                }
            );
            // The JS name is RNBridgeModule while the class is RNPushNotificationModule; JS code
            // must use the registered string, not the class name.
            packageBuilder.AddModule("RNBridgeModule", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new RNPushNotificationModule();
                    // A Void method: the wrapper returns nothing to JS, so any outcome of
                    // checkPermissions has to come back through the events wired by the
                    // initializers below.
                    moduleBuilder.AddMethod("checkPermissions", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string>(reader, out value0);
                            module.checkPermissions(value0);
                        }
                    );
                    moduleBuilder.AddMethod("postLocalNotification", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            Notification value0;
                            int value1;
                            // The first argument is decoded by the Notification reader installed
                            // in CreateObjectSerializers, so only the keys that reader recognises
                            // reach the module; the second argument is read as an int.
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<Notification, int>(reader, out value0, out value1);
                            module.postLocalNotification(value0, value1);
                        }
                    );
                    moduleBuilder.AddMethod("scheduleLocalNotification", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            ScheduledNotification value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<ScheduledNotification>(reader, out value0);
                            // Decoded by the ScheduledNotification reader below, which also picks
                            // up the date key.
                            module.scheduleLocalNotification(value0);
                        }
                    );
                    moduleBuilder.AddMethod("getInitialNotification", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            // Takes no JS arguments, so the reader is never consumed; the
                            // ReactPromise carries writer, resolve and reject so the module can
                            // settle it later with a JSValue or an error.
                            module.getInitialNotification(new Microsoft.ReactNative.Managed.ReactPromise<Microsoft.ReactNative.Managed.JSValue>(writer, resolve, reject));
                        }
                    );
                    moduleBuilder.AddMethod("setBadgeCount", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            int value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<int>(reader, out value0);
                            // The single JS argument is read as an int and passed straight
                            // through; no range check happens here.
                            module.setBadgeCount(value0);
                        }
                    );
                    moduleBuilder.AddMethod("cancelLocalNotifications", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            int value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<int>(reader, out value0);
                            // Reads one int argument, unlike cancelAllLocalNotifications below,
                            // which reads none.
                            module.cancelLocalNotifications(value0);
                        }
                    );
                    moduleBuilder.AddMethod("cancelAllLocalNotifications", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            module.cancelAllLocalNotifications();
                        }
                    );
                    moduleBuilder.AddMethod("registerNotificationActions", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            module.registerNotificationActions();
                        }
                    );
                    // Initializers receive the IReactContext when the module is set up, which
                    // method wrappers never see. This one fills the module's notificationReceived
                    // delegate so the module can push events to JS on its own.
                    moduleBuilder.AddInitializer((Microsoft.ReactNative.IReactContext reactContext) =>
                        {
                            module.notificationReceived = (Microsoft.ReactNative.Managed.JSValue arg0) =>
                                {
                                    // Each emit builds a new managed ReactContext around the
                                    // captured IReactContext and raises notificationReceived on
                                    // RCTDeviceEventEmitter with the payload unchanged, so JS
                                    // listeners subscribe by that exact event name.
                                    new Microsoft.ReactNative.Managed.ReactContext(reactContext).EmitJSEvent<Microsoft.ReactNative.Managed.JSValue>("RCTDeviceEventEmitter", "notificationReceived", arg0);
                                }
                                ;
                        }
                    );
                    // A second, separate initializer with the same pattern; it fills
                    // remoteNotificationsRegistered so registration results can be emitted under
                    // their own event name.
                    moduleBuilder.AddInitializer((Microsoft.ReactNative.IReactContext reactContext) =>
                        {
                            module.remoteNotificationsRegistered = (Microsoft.ReactNative.Managed.JSValue arg0) =>
                                {
                                    new Microsoft.ReactNative.Managed.ReactContext(reactContext).EmitJSEvent<Microsoft.ReactNative.Managed.JSValue>("RCTDeviceEventEmitter", "remoteNotificationsRegistered", arg0);
                                }
                                ;
                        }
                    );
                    return module;
                }
            );
            // Both geocoder methods are promise based and resolve with a JSValue, leaving the
            // result shape to the module.
            packageBuilder.AddModule("RNGeocoder", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new GeocoderModule();
                    moduleBuilder.AddMethod("geocodeAddress", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string>(reader, out value0);
                            // The address arrives as a single string argument.
                            module.geocodeAddress(value0, new Microsoft.ReactNative.Managed.ReactPromise<Microsoft.ReactNative.Managed.JSValue>(writer, resolve, reject));
                        }
                    );
                    moduleBuilder.AddMethod("geocodePosition", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            Microsoft.ReactNative.Managed.JSValue value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<Microsoft.ReactNative.Managed.JSValue>(reader, out value0);
                            // The position arrives as a raw JSValue, so its fields are read by the
                            // module, not by a converter here.
                            module.geocodePosition(value0, new Microsoft.ReactNative.Managed.ReactPromise<Microsoft.ReactNative.Managed.JSValue>(writer, resolve, reject));
                        }
                    );
                    return module;
                }
            );
            // The JS name CytatroRNShare is registered for CytatroRNShareModule; only the open
            // method is exposed.
            packageBuilder.AddModule("CytatroRNShare", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new CytatroRNShareModule();
                    moduleBuilder.AddMethod("open", Microsoft.ReactNative.MethodReturnType.TwoCallbacks, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            Microsoft.ReactNative.Managed.JSValue value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<Microsoft.ReactNative.Managed.JSValue>(reader, out value0);
                            // Order matters with TwoCallbacks: the first delegate goes to resolve
                            // and the second to reject, matching the success and failure callbacks
                            // JS passes in that order. Either delegate writes its JSValue as a
                            // one-element argument list.
                            module.open(value0, (Microsoft.ReactNative.Managed.JSValue value) =>
                                {
                                    resolve.Invoke(Microsoft.ReactNative.Managed.JSValueWriter.WriteArgs<Microsoft.ReactNative.Managed.JSValue>(writer, value));
                                }
                                , (Microsoft.ReactNative.Managed.JSValue value) =>
                                {
                                    reject.Invoke(Microsoft.ReactNative.Managed.JSValueWriter.WriteArgs<Microsoft.ReactNative.Managed.JSValue>(writer, value));
                                }
                                );
                        }
                    );
                    return module;
                }
            );
            // The JS name RNKeychainManager is registered for KeyChainModule. Setters and resets
            // settle a ReactPromise of bool, while getters settle one of JSValue, so getters can
            // return structured credentials.
            packageBuilder.AddModule("RNKeychainManager", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new KeyChainModule();
                    moduleBuilder.AddMethod("setGenericPasswordForOptions", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0, value1, value2, value3;
                            // Four string arguments are read in JS order and passed positionally,
                            // so swapping their order on either side silently changes which value
                            // the module gets.
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string, string, string, string>(reader, out value0, out value1, out value2, out value3);
                            module.setGenericPasswordForOptions(value0, value1, value2, value3, new Microsoft.ReactNative.Managed.ReactPromise<bool>(writer, resolve, reject));
                        }
                    );
                    moduleBuilder.AddMethod("getGenericPasswordForOptions", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string>(reader, out value0);
                            // Only one string is read for a lookup; the promise resolves with
                            // whatever JSValue the module produces.
                            module.getGenericPasswordForOptions(value0, new Microsoft.ReactNative.Managed.ReactPromise<Microsoft.ReactNative.Managed.JSValue>(writer, resolve, reject));
                        }
                    );
                    moduleBuilder.AddMethod("resetGenericPasswordForOptions", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string>(reader, out value0);
                            // Reset takes the same single string as the getter and reports through
                            // a bool promise.
                            module.resetGenericPasswordForOptions(value0, new Microsoft.ReactNative.Managed.ReactPromise<bool>(writer, resolve, reject));
                        }
                    );
                    moduleBuilder.AddMethod("setInternetCredentialsForServer", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0, value1, value2, value3;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string, string, string, string>(reader, out value0, out value1, out value2, out value3);
                            // Same four-string, bool-promise shape as
                            // setGenericPasswordForOptions, but for the server-keyed store.
                            module.setInternetCredentialsForServer(value0, value1, value2, value3, new Microsoft.ReactNative.Managed.ReactPromise<bool>(writer, resolve, reject));
                        }
                    );
                    moduleBuilder.AddMethod("getInternetCredentialsForServer", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string>(reader, out value0);
                            module.getInternetCredentialsForServer(value0, new Microsoft.ReactNative.Managed.ReactPromise<Microsoft.ReactNative.Managed.JSValue>(writer, resolve, reject));
                        }
                    );
                    moduleBuilder.AddMethod("resetInternetCredentialsForServer", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string>(reader, out value0);
                            module.resetInternetCredentialsForServer(value0, new Microsoft.ReactNative.Managed.ReactPromise<bool>(writer, resolve, reject));
                        }
                    );
                    return module;
                }
            );
            // RNFusedLocation exposes a one-shot position request plus start and stop calls for
            // continuous observation.
            packageBuilder.AddModule("RNFusedLocation", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new RNFusedLocation();
                    moduleBuilder.AddMethod("getCurrentPosition", Microsoft.ReactNative.MethodReturnType.TwoCallbacks, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            Microsoft.ReactNative.Managed.JSValue value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<Microsoft.ReactNative.Managed.JSValue>(reader, out value0);
                            // The first delegate resolves with a position JSValue and the second
                            // rejects with an error JSValue, each written as a single argument.
                            module.getCurrentPosition(value0, (Microsoft.ReactNative.Managed.JSValue value) =>
                                {
                                    resolve.Invoke(Microsoft.ReactNative.Managed.JSValueWriter.WriteArgs<Microsoft.ReactNative.Managed.JSValue>(writer, value));
                                }
                                , (Microsoft.ReactNative.Managed.JSValue value) =>
                                {
                                    reject.Invoke(Microsoft.ReactNative.Managed.JSValueWriter.WriteArgs<Microsoft.ReactNative.Managed.JSValue>(writer, value));
                                }
                                );
                        }
                    );
                    moduleBuilder.AddMethod("startObserving", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            Microsoft.ReactNative.Managed.JSValue value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<Microsoft.ReactNative.Managed.JSValue>(reader, out value0);
                            // Options arrive as a raw JSValue; being Void, the call returns
                            // nothing to JS.
                            module.startObserving(value0);
                        }
                    );
                    moduleBuilder.AddMethod("stopObserving", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            // Takes no arguments and, being Void, returns nothing to JS.
                            module.stopObserving();
                        }
                    );
                    return module;
                }
            );
            // Launcher exposes one Void method taking a single string argument.
            packageBuilder.AddModule("Launcher", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new Launcher();
                    moduleBuilder.AddMethod("launchFile", Microsoft.ReactNative.MethodReturnType.Void, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            string value0;
                            Microsoft.ReactNative.Managed.JSValueReader.ReadArgs<string>(reader, out value0);
                            module.launchFile(value0);
                        }
                    );
                    return module;
                }
            );
            packageBuilder.AddModule("TouchDetection", (Microsoft.ReactNative.IReactModuleBuilder moduleBuilder) =>
                {
                    var module = new TouchDetection();
                    // The method name keeps its leading capital, so JS must call IsTouchDevice
                    // exactly; the promise resolves with a JSValue chosen by the module.
                    moduleBuilder.AddMethod("IsTouchDevice", Microsoft.ReactNative.MethodReturnType.Promise, (Microsoft.ReactNative.IJSValueReader reader, Microsoft.ReactNative.IJSValueWriter writer, Microsoft.ReactNative.MethodResultCallback resolve, Microsoft.ReactNative.MethodResultCallback reject) =>
                        {
                            module.IsTouchDevice(new Microsoft.ReactNative.Managed.ReactPromise<Microsoft.ReactNative.Managed.JSValue>(writer, resolve, reject));
                        }
                    );
                    return module;
                }
            );
        }

        /// <summary>
        /// Assigns the static ReadValue and WriteValue delegates that ReadArgs, ReadValue and the
        /// property writers consult for these two types. Each assignment replaces any earlier one,
        /// so calling this again only reinstalls the same lambdas.
        /// </summary>
        internal void CreateObjectSerializers()
        {
            // A new Notification is created before any input is inspected, so the result is never
            // null and any field whose key is absent keeps its default.
            Microsoft.ReactNative.Managed.JSValueReaderOf<Notification>.ReadValue = (Microsoft.ReactNative.IJSValueReader reader, out Notification value) =>
                {
                    value = new Notification();
                    string propertyName;
                    // Anything other than a JSON object, such as null, a string or an array, skips
                    // the loop; a JS null argument therefore yields a Notification with default
                    // fields instead of null.
                    if (reader.ValueType == Microsoft.ReactNative.JSValueType.Object)
                    {
                        // GetNextObjectProperty advances to each key in turn and returns false
                        // after the last, ending the loop.
                        while (reader.GetNextObjectProperty(out propertyName))
                        {
                            switch (propertyName)
                            {
                                case "title":
                                    value.title = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "body":
                                    value.body = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "id":
                                    // id and badge are read as int, so JS numbers for these keys
                                    // are taken as integers.
                                    value.id = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<int>(reader);
                                    break;
                                case "identifier":
                                    value.identifier = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "badge":
                                    value.badge = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<int>(reader);
                                    break;
                                case "sound":
                                    value.sound = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "topic":
                                    value.topic = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "data":
                                    // data is read as a string-to-string dictionary, so its values
                                    // are expected to be strings.
                                    value.data = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<System.Collections.Generic.Dictionary<string, string>>(reader);
                                    break;
                                case "custom":
                                    // custom is decoded through whatever reader is registered for
                                    // UserData.
                                    value.custom = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<UserData>(reader);
                                    break;
                            }
                        }
                    }
                }
                ;
            // Writes null for a null Notification; otherwise writes an object with all nine keys
            // in a fixed order, so a JS consumer sees every key even when its field still holds
            // its default.
            Microsoft.ReactNative.Managed.JSValueWriterOf<Notification>.WriteValue = (Microsoft.ReactNative.IJSValueWriter writer, Notification value) =>
                {
                    if (value != null)
                    {
                        writer.WriteObjectBegin();
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<string>(writer, "title", value.title);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<string>(writer, "body", value.body);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<int>(writer, "id", value.id);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<string>(writer, "identifier", value.identifier);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<int>(writer, "badge", value.badge);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<string>(writer, "sound", value.sound);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<string>(writer, "topic", value.topic);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<System.Collections.Generic.Dictionary<string, string>>(writer, "data", value.data);
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<UserData>(writer, "custom", value.custom);
                        writer.WriteObjectEnd();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                }
                ;
            // Installed alongside the Notification converters because ScheduledNotification
            // arguments are decoded through ReadArgs in scheduleLocalNotification.
            Microsoft.ReactNative.Managed.JSValueReaderOf<ScheduledNotification>.ReadValue = (Microsoft.ReactNative.IJSValueReader reader, out ScheduledNotification value) =>
                {
                    // Same rule as Notification: a non-object input yields a ScheduledNotification
                    // whose fields, date included, keep their defaults.
                    value = new ScheduledNotification();
                    string propertyName;
                    if (reader.ValueType == Microsoft.ReactNative.JSValueType.Object)
                    {
                        while (reader.GetNextObjectProperty(out propertyName))
                        {
                            switch (propertyName)
                            {
                                // The keys of the Notification reader above, read the same way,
                                // and "date". Any other key does not reach this object.
                                case "title":
                                    value.title = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "body":
                                    value.body = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "id":
                                    value.id = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<int>(reader);
                                    break;
                                case "identifier":
                                    value.identifier = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "badge":
                                    value.badge = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<int>(reader);
                                    break;
                                case "sound":
                                    value.sound = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "topic":
                                    value.topic = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<string>(reader);
                                    break;
                                case "data":
                                    value.data = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<System.Collections.Generic.Dictionary<string, string>>(reader);
                                    break;
                                case "custom":
                                    value.custom = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<UserData>(reader);
                                    break;
                                case "date":
                                    // The date key is converted to System.DateTime by the
                                    // library's DateTime reader.
                                    value.date = Microsoft.ReactNative.Managed.JSValueReader.ReadValue<System.DateTime>(reader);
                                    break;
                            }
                        }
                    }
                }
                ;
            // Writes null for a null value; otherwise writes an object holding only the date key,
            // so none of the notification fields read above are included in the written form.
            Microsoft.ReactNative.Managed.JSValueWriterOf<ScheduledNotification>.WriteValue = (Microsoft.ReactNative.IJSValueWriter writer, ScheduledNotification value) =>
                {
                    if (value != null)
                    {
                        writer.WriteObjectBegin();
                        Microsoft.ReactNative.Managed.JSValueWriter.WriteObjectProperty<System.DateTime>(writer, "date", value.date);
                        writer.WriteObjectEnd();
                    }
                    else
                    {
                        writer.WriteNull();
                    }
                }
                ;
        }

        /// <summary>
        /// Called last by CreatePackageImplementation; it has no other work than installing the
        /// object converters.
        /// </summary>
        internal void CreateSerializers()
        {
            this.CreateObjectSerializers();
        }
    }
}
