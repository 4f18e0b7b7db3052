/// <summary>
/// Pairs an integer fine type and a cost with DayCycle's sData, taken when the fine is constructed.
/// </summary>
public struct IbayFine {
	public int typename;
	public int finecost;
    public DayCycle.Data data;
    public IbayFine(int name, int finecost) {
        typename = name;
        this.finecost = finecost;
        data = Sing<DayCycle>.get.sData;
    }
}
