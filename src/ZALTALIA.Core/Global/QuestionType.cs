namespace ZALTALIA.Core
{
    /// <summary>
    /// IncidentQuestions.QuestionType values (as FormDefinitions saves them; photos and notes are the form's own rows).
    /// </summary>
    public enum QuestionType
    {
        HiddenEditor = -2,
        Photos = -1,
        Text = 0,
        Date = 1,
        Time = 2,
        DateTime = 3,
        YesNo = 4,
        TickBox = 5,
        Signature = 6,
        Map = 7,
        Editor = 8,
        DateBetween = 9
    }
}
