/// <summary>
/// How many indices a list selection may hold: one, one unbroken range, or any number of ranges.
/// </summary>
public enum ListSelectionMode
{
	SingleSelection,
	SingleIntervalSelection,
	MultipleIntervalSelection
}
