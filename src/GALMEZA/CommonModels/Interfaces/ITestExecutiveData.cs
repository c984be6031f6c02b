namespace GALMEZA.CommonModels.Interfaces;

/// <summary>
/// A stored table cell of the test executive.
/// </summary>
public interface ITestExecutiveData : IDataTableCell
{
}
