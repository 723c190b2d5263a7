// Stands in for the SCADA host program's Jalmenex libraries; written from their callers in src/.
namespace Jalmenex.General {
  public interface IDeepCloneable<T> {
    T DeepClone();
  }
}

namespace Jalmenex.ExternalInterfaces {
  using Jalmenex.ExternalInterfaces.Interfaces;

  // A model that the host shows in its configuration tree.
  public interface IModelInfo {
    bool IsModified { get; set; }
    IModelInfo? ParentModelInfo { get; }
    INodeContainer CreateNodeContainer(IModuleHost host);
    IList<IModelInfo> GetModelChildren();
    IEnumerable<IParameter> GetDeviceParameters(IDeviceParameterFactory parameterFactory);
  }

  public interface IParameter {
  }

  public interface IDeviceParameterFactory {
  }
}

namespace Jalmenex.ExternalInterfaces.Interfaces {
  public interface INodeContainer {
  }

  public interface IModuleHost {
  }

  // The host's side of device templates: where they lie, and its converter that unpacks the selected files.
  public interface IDeviceTemplateHost {
    string GetInitialNetDeviceLocalDirectory();
    Task<IEnumerable<string>> RunDeviceTemplateConverter(IEnumerable<string> selectedPaths);
  }
}

namespace Jalmenex.DeviceTemplates.Properties {
  // File-dialog filter texts and titles of the host's device templates.
  public static class Resources {
    public static string DeviceTemplates => "Device templates";
    public static string DeviceTemplateSave => "Save device template";
    public static string DeviceTemplatesLoad => "Load device templates";
    public static string AllFiles => "All files";
  }
}
