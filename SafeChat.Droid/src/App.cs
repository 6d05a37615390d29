/*
 * Boots the Android application when the process creates the app object. It registers core
 * contracts against platform and data-access implementations in an Autofac container and hands the
 * built container to DependencyManager. It then initializes the database and the singleton
 * managers, each given the same shared auth, crypto, settings and device-info instances. If the
 * user counts as logged in, queued messages are sent, and the image loader is finally given an
 * HttpClient built on a custom handler.
 */
using System;
using System.Net.Http;
using Android.App;
using Autofac;
using Autofac.Core;
using SOLROTIA.Core;
using SOLROTIA.Core.Contracts;
using SOLROTIA.Core.Contracts.Logging;
using SOLROTIA.Core.IoC;
using FFImageLoading;
using FFImageLoading.Config;
using SafeChat.Core.Configurations;
using SafeChat.Core.Contracts.Common;
using SafeChat.Core.Contracts.Platforms;
using SafeChat.Core.Helpers;
using SafeChat.DataAccess;
using SafeChat.DataAccess.Managers;
using SafeChat.DataAccess.Repositories;
using SafeChat.Droid.DataAccess;
using SafeChat.Droid.Helpers;
using SafeChat.Droid.Impl;
using SafeChat.Droid.Services;
using SafeChat.Services;
using SafeChat.Services.Network.Core;

namespace SafeChat.Droid
{
    [Application]
	public class App:Application
	{
        /// <summary>
        /// Holds whichever activity last called setCurrentActivity; it stays null until then and is
        /// never cleared here.
        /// </summary>
        private Activity mCurrentActivity;

        public static IContainer Container { get; set; }

        /// <summary>
        /// The JNI handle constructor lets the Android runtime create the managed wrapper for this
        /// application object.
        /// </summary>
        public App(IntPtr handle, Android.Runtime.JniHandleOwnership transfer) :
           base(handle, transfer)
        {
        }

        public override void OnCreate()
        {
            // Initialize runs before base.OnCreate, so the container and managers are ready by the
            // time this method returns.
            Initialize();

            base.OnCreate();
        }

        public Activity getCurrentActivity()
        {
            return mCurrentActivity;
        }

        public void setCurrentActivity(Activity mCurrentActivity)
        {
            this.mCurrentActivity = mCurrentActivity;
        }

        private void Initialize()
        {
            var builder = new ContainerBuilder();

            builder.RegisterType<ConfigurationManager>().As<IConfigurationManager>().SingleInstance();

            builder.RegisterType<PackageNameDroid>().As<IPackageName>().SingleInstance();

            builder.RegisterType<MatterRepository>().As<IMatterRepository>().InstancePerDependency();

            builder.RegisterType<AndroidConsoleLogWriter>().As<ILogWriter>().SingleInstance();
            builder.RegisterType<Logger>().As<ILogger>().SingleInstance();
            // Registered as its own concrete type, so consumers ask for SELNERIOHttpClient
            // directly and get a new instance on each resolve.
            builder.RegisterType<SELNERIOHttpClient>().As<SELNERIOHttpClient>().InstancePerDependency();
            builder.RegisterType<TokenService>();

            builder.RegisterType<ErrorView>().As<IErrorView>().SingleInstance();
            builder.RegisterType<ErrorHandler>().As<IErrorHandler>().SingleInstance();
            builder.RegisterType<ErrorReportingView>().As<IErrorReportingView>().SingleInstance();

            // RegisterInstance reuses the existing static singleton, so resolving
            // IAuthenticationService yields the same object passed to the managers below.
            builder.RegisterInstance(AuthService.Current).As<IAuthenticationService>().SingleInstance();
            
            builder.RegisterInstance(UserSettingsService.Current).As<IUserSettingsService>().SingleInstance();
            builder.RegisterInstance(DeviceInfoService.Current).As<IDeviceInfoService>().SingleInstance();
            builder.RegisterType<MatterRepository>().As<IMatterRepository>().InstancePerDependency();
            builder.RegisterType<ChatUserRepository>().As<IChatUserRepository>().InstancePerDependency();
            builder.RegisterType<ChatMessageRepository>().As<IChatMessageRepository>().InstancePerDependency();
            builder.RegisterType<ChatMatterUserRepository>().As<IChatMatterUserRepository>().InstancePerDependency();


            // Build freezes the registrations, so every registration has to appear above this line
            // to be resolvable.
            DependencyManager.SetContainer(builder.Build());

            // The database is given its platform folder path before any manager is initialized.
            AppDatabase.Current.Initialize(new DataBaseFolderPath());
            DataSyncManager.Current.Initialize(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current);
            ChatMessageManager.Current.Initialize(AuthService.Current,CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current);
            MatterManager.Current.Initialize(AuthService.Current, CryptoService.Current, UserSettingsService.Current, DeviceInfoService.Current);

            // Pending messages are sent only when the settings service reports a logged-in user.
            if (UserSettingsService.Current.isLoggedIn(DeviceInfoService.Current, AuthService.Current, CryptoService.Current))
            {
                MessageSender.Current.SendPendingMessages();
            }

            // Image downloads go through an HttpClient wrapping CustomFFHttpClient as its message
            // handler.
            ImageService.Instance.Initialize(new Configuration() { HttpClient = new HttpClient(new CustomFFHttpClient()) });
        }
    }
}
