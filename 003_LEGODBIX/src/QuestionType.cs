/*
 * Names the two kinds of arithmetic question: multiplication and division.
 */
namespace LEGO.DBIX
{
    public enum QuestionType
    {
        Multiplication,
        Division
    }
}
