/*
 * Pairs the game wrapper, held as a string, with its metadata.
 */
namespace Melnovia
{
	public class SaveTransferObject
	{
		public string Wrapper;
		public MetaData Meta = new MetaData();
	}
}
