/*
 * Holds three strings, name, body and pic, as one value.
 */
namespace Calvabex {
public struct AchDesc {
    public string name;
    public string body;
    public string pic;

    public AchDesc(string name, string body, string pic) {
        this.name = name;
        this.body = body;
        this.pic = pic;
    }

    /// <summary>
    /// True only when all three fields are null or empty, as they are after Clear.
    /// </summary>
    public bool IsEmpty() {
        return string.IsNullOrEmpty(name) && string.IsNullOrEmpty(body) && string.IsNullOrEmpty(pic);
    }

    public void Clear()
    {
        name = null;
        body = null;
        pic = null;
    }
}
}
