
/*
 * Carries the storage manager whose state changed, e.g. when FileStorageManager initializes.
 */
namespace Playful.SuperLucky.Storage {
  public class StorageManagerStateChangedEvent {
    public StorageManagerStateChangedEvent(IStorageManager manager) {
      Manager = manager;
    }

    public IStorageManager Manager { get; private set; }
  }
}
