/*
 * Build metadata for telemetry. Each property returns a fixed string that marks a local
 * development build with no branch or commit, so the values never change at run time.
 */
namespace Playful.SuperLucky.Telemetry {
  
  public static class BuildInfo {
    public static string BuildName {
      get {
        string name = "LOCAL_BUILD";
        return name;
      }
    }

    public static string BuildBranch {
      get {
        string branch = "NO_BRANCH";
        return branch;
      }
    }

    public static string BuildConfiguration {
      get {
        string configuration = "DEV";
        return configuration;
      }
    }
    public static string BinarySource {
      get {
        string source = "UNOFFICIAL";
        return source;
      }
    }
    public static string ChangelistId {
      get {
        string changelistId = "NO_COMMIT_SHA";
        return changelistId;
      }
    }
  }
}
