/// <summary>
/// Reference-counted handle of a loaded resource, as the managers and load queues hold it;
/// ResourceHandle realizes it.
/// </summary>
public interface IResourceHandle
{
	bool Retain();
	void Release();
	void GarbageCollect();
	void Unload();
}
