using System;
using System.Collections;
using System.Windows;
using System.Windows.Markup;
using System.Xaml;

namespace Talrenix.WPF.Markup
{
  /// <summary>
  /// Provides access to a static resource but resolved once when
  /// the element is initialized. Available in .NET Framework 4.0,
  /// WPF only.
  /// </summary>
  public class Alias : MarkupExtension
  {
    public string ResourceKey
    {
      get;
      set;
    }

    public Alias()
    {
    }
    
    public Alias(string resourceKey)
    {
      ResourceKey = resourceKey;
    }

    /// <summary>
    /// Looks first in the root object of the XAML being loaded, when that root is a resource
    /// dictionary, then falls back to application-wide lookup. A resource stored locally with a
    /// null value therefore also falls through to the application lookup.
    /// </summary>
    public override object ProvideValue(IServiceProvider serviceProvider)
    {
      return _ProvideLocalValue(serviceProvider) ?? _ProvideApplicationValue();
    }

    private object _ProvideLocalValue(IServiceProvider serviceProvider)
    {
      IRootObjectProvider svc = (IRootObjectProvider)serviceProvider.GetService(typeof(IRootObjectProvider));

      if (svc == null)
      {
        // Cannot obtain the service requested
        return null;
      }

      IDictionary rd = svc.RootObject as IDictionary;

      if (rd == null)
      {
        // If root isn't a dictionary, don't even try
        return null;
      }

      // Contains is checked first so that a missing key returns null and triggers the application
      // fallback.
      return rd.Contains(ResourceKey) ? rd[ResourceKey] : null;
    }

    private object _ProvideApplicationValue()
    {
      // Returns null when the key is not found. Application.Current is null outside a running WPF
      // application, such as some designer or test hosts, and then this line throws.
      return Application.Current.TryFindResource(ResourceKey);
    }
  }
}
