namespace GALMEZA.CommonModels;

/// <summary>
/// A display name paired with the object it stands for, as shown in a selection list.
/// </summary>
public class ObjectWrapperModel
{
    public string Name { get; }

    public object Context { get; }

    public ObjectWrapperModel(string name, object context)
    {
        Name = name;
        Context = context;
    }
}
