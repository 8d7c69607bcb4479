/// <summary>
/// Orders id-tagged sizes by size; size differences under 0.001 compare as equal.
/// </summary>
public class Sizer : System.IComparable<Sizer> {
	public int id;
	public float size;
	public Sizer(int id, float size){
		this.id=id;
		this.size=size;
	}
	public int CompareTo(Sizer other){
		return (int)(size*1000f - other.size*1000f);
	}
}
