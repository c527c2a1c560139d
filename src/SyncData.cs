/*
 * SyncData keeps a value in step with one database location. The constructor that takes a
 * reference subscribes OnGetData to its ValueChanged event, and subclasses override OnGetData to
 * fill _data. ClearAll unsubscribes and nulls both _data and the reference.
 */
using Firebase.Database;


public class SyncData<T> where T : class, new()
{
    // 資料路徑
    protected DatabaseReference SyncRef;

    // 資料本體
    protected T _data = new T();

    // 建構子
    protected SyncData() { }
    protected SyncData(DatabaseReference syncRef)
    {
        SyncRef = syncRef;
        StartAutoFetching();
    }

    // 同步中的資料
    public T Data { get { return _data; } }

    // 無須同步時清除
    virtual protected void ClearAll()
    {
        // Unsubscribing must come before SyncRef is nulled, since StopAutoFetching dereferences
        // it.
        StopAutoFetching();
        _data = null;
        SyncRef = null;
    }

    // 開始自動立即取值
    protected void StartAutoFetching()
    {
        SyncRef.ValueChanged += OnGetData;
    }

    // 停止自動取值
    protected void StopAutoFetching()
    {
        SyncRef.ValueChanged -= OnGetData;
    }

    // 立即取值,並依條件轉換成Propertity和Propertity賦予Value
    virtual protected void OnGetData(object sender, ValueChangedEventArgs args)
    {

    }
}
