/*
 * Answer types for a Pergunta, numbered without gaps from 0 to 4.
 */
namespace Caracterizacao.Helpers
{
	public enum TiposResposta
	{
		Opcoes = 0,
		Itervalos = 1,
		Valor = 2,
		OpcoesMultiplas = 3,
		Numerico = 4
    }
}
