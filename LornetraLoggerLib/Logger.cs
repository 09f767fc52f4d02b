/*
 * Sets up log4net for a desktop or web host and gives static calls that write through one logger
 * named "default". Run a configure method first. It puts a size-rolling file appender on the root
 * logger, and the web version also hangs a mail appender on "default". Events logged here reach
 * the file by inheritance from root. ShutDown closes the appenders.
 */
using System;
using System.Reflection;
using System.Security;
using System.IO;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Core;
using log4net.Config;
using System.Net.Mail;


namespace Lornetra.LoggerLib
{
    public static class Logger
    {
        public static void ConfigureForDesktop()
        {
            try
            {
                RollingFileAppender roller = new RollingFileAppender();
                roller.Name = "RollingAppender";
                // The log path is a Logs subfolder beside the entry executable. GetEntryAssembly
                // can be null in some hosts; that throws here, and the empty catch leaves logging
                // unconfigured.
                roller.File = Path.Combine(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location), @"Logs\Application.log");
                roller.AppendToFile = true;
                roller.MaximumFileSize = "10MB";
                // Rolls on size alone. Once the file passes 10MB it is renamed to a numbered
                // backup and a fresh file starts under the same name, as StaticLogFileName asks.
                roller.RollingStyle = RollingFileAppender.RollingMode.Size;
                roller.DatePattern = "yyyy.MM.dd";
                roller.StaticLogFileName = true;
                roller.Layout = new PatternLayout("%date [Thread: %thread] %-5level - %message%newline");
                roller.Threshold = Level.All;
                // log4net applies the properties set above only when ActivateOptions runs, so it
                // must come after them and before the appender is used.
                roller.ActivateOptions();
                // Attaches the appender to the root logger, so every logger, "default" included,
                // writes to the file.
                BasicConfigurator.Configure(roller);
            }
            catch (Exception)
            {
            }
        }

        public static void ConfigureForWeb(string rootFolder, string fromEmail, string toEmail, string user, string password)
        {
            try
            {
                RollingFileAppender roller = new RollingFileAppender();
                roller.Name = "RollingAppender";
                roller.File = Path.Combine(rootFolder, @"Logs\Log.txt");
                roller.AppendToFile = true;
                roller.MaximumFileSize = "10MB";
                roller.RollingStyle = RollingFileAppender.RollingMode.Size;
                roller.DatePattern = "yyyy.MM.dd";
                roller.StaticLogFileName = true;
                roller.Layout = new PatternLayout("%date [Thread: %thread] %-5level - %message%newline");
                roller.Threshold = Level.All;
                roller.ActivateOptions();

                SmtpAppenderEx smtpAppender = new SmtpAppenderEx();
                smtpAppender.To = toEmail;
                smtpAppender.From = fromEmail;
                smtpAppender.SmtpHost = "smtp.gmail.com";
                smtpAppender.Port = 587;
                smtpAppender.Username = user;
                smtpAppender.Password = password;

                smtpAppender.Subject = "SampleSite.example Log";
                // With Lossy off, events at Error or above are held and mailed in batches of about
                // ten, not as one message per error.
                smtpAppender.BufferSize = 10;
                smtpAppender.Lossy = false;
                smtpAppender.Layout = new PatternLayout("%date [Thread: %thread] %-5level - %message%newline%newline%newline");
                smtpAppender.Threshold = Level.Error;
                smtpAppender.ActivateOptions();

                BasicConfigurator.Configure(roller);

                // The cast relies on the default hierarchy repository. Attaching here rather than
                // to root means only events sent through this class's methods are mailed.
                log4net.Repository.Hierarchy.Logger hierLogger = (log4net.Repository.Hierarchy.Logger)GetLogger().Logger;
                hierLogger.AddAppender(smtpAppender);
            }
            catch (Exception)
            {
            }
        }

        public static void ShutDown()
        {
            // Flushes the mail buffer so a part-filled batch of errors is still sent, and closes
            // the log file.
            LogManager.Shutdown();
        }


        public static void LogError(string text)
        {
            ILog log = GetLogger();
            if (log == null) return;
            log.Error(text);
        }

        public static void LogError(Exception e)
        {
            ILog log = GetLogger();
            if (log == null) return;
            log.Error(e);
        }

        public static void LogMessage(string text)
        {
            ILog log = GetLogger();
            if (log == null) return;
            log.Info(text);
        }

        private static ILog GetLogger()
        {
            // Every call returns the same named logger, the one the web setup hangs the mail
            // appender on.
            return LogManager.GetLogger("default");
        }
    }
}
