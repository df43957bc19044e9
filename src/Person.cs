/// <summary>
/// Holds a named character and its like value, changed by DialogManager.
/// </summary>
[System.Serializable]
public class Person
{
    public string name;
    public int likeValue;
}
