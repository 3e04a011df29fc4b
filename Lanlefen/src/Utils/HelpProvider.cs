/*
 * Adds context help to WPF elements through two attached properties, HelpTopic and HelpBaseUrl,
 * and a class-wide binding for the Help command on every FrameworkElement. When the command runs,
 * it walks from the element that raised it up the visual tree. It takes the nearest topic and the
 * nearest base URL and opens their joined URL with Process.Start.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace Lanlefen.Utils
{
	public static class HelpProvider
	{
		/// <summary>
		/// The static constructor runs on first use of the class, for example when an attached
		/// property is set. The Help binding exists only from then on.
		/// </summary>
		static HelpProvider()
		{
			CommandManager.RegisterClassCommandBinding(
				typeof(FrameworkElement),
				new CommandBinding(
					ApplicationCommands.Help,
					Executed,
					CanExecute));
		}

		public static string GetHelpTopic(DependencyObject d)
		{
			return (string)d.GetValue(HelpTopicProperty);
		}

		public static void SetHelpTopic(DependencyObject d, string value)
		{
			d.SetValue(HelpTopicProperty, value);
		}

		public static readonly DependencyProperty HelpTopicProperty =
			DependencyProperty.RegisterAttached(
				"HelpTopic",
				typeof(String),
				typeof(HelpProvider));

		public static string GetHelpBaseUrl(DependencyObject d)
		{
			return (string)d.GetValue(HelpBaseUrlProperty);
		}

		public static void SetHelpBaseUrl(DependencyObject d, string value)
		{
			d.SetValue(HelpBaseUrlProperty, value);
		}


		public static readonly DependencyProperty HelpBaseUrlProperty =
			DependencyProperty.RegisterAttached(
				"HelpBaseUrl",
				typeof(String),
				typeof(HelpProvider));

		private static void CanExecute(object sender, CanExecuteRoutedEventArgs args)
		{
			// Always enabled; Executed itself does nothing when no base URL is found.
			args.CanExecute = true;
		}

		private static void Executed(object sender, ExecutedRoutedEventArgs args)
		{
			string topic;
			string baseUrl;
			FindHelpUrlParts(args.OriginalSource as DependencyObject, out baseUrl, out topic);

			if (baseUrl == null)
			{
				return;
			}

			// A base URL of "help" and a topic of "plates" open "help/plates". A missing topic
			// leaves a trailing slash.
			Process.Start($"{baseUrl}/{topic}");
		}

		private static void FindHelpUrlParts(DependencyObject element, out string baseUrl, out string topic)
		{
			baseUrl = null;
			topic = null;
			// The walk continues until both parts are non-empty or the root is passed.
			while (element != null && (string.IsNullOrEmpty(topic) || string.IsNullOrEmpty(baseUrl)))
			{
				// Only null is replaced, so an empty string set on a nearer element is kept over
				// any ancestor's value.
				if (topic == null)
				{
					topic = GetHelpTopic(element);
				}

				if (baseUrl == null)
				{
					baseUrl = GetHelpBaseUrl(element);
				}

				element = VisualTreeHelper.GetParent(element);
			}
		}
	}
}
