/*
 * Kinds of schooling, with explicit values that skip 3: Profij is 4.
 */
namespace Caracterizacao.Helpers
{
	public enum TipoDeEnsino
	{
		Regular = 0,
		Profissional = 1,
		Recorrente = 2,
		Profij = 4
	}
}
