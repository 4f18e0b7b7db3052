/// <summary>
/// Two head variants, head1 and head2, numbered zero and one.
/// </summary>
public enum HeadType
{
    head1 = 0,
    head2 = 1,
}
