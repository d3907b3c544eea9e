namespace CryptoServices
{
    /// <summary>
    /// SignNone is -1, so default(DocSignState) is SignDir (0), not SignNone.
    /// </summary>
    public enum DocSignState
    {
        SignNone = -1,
        SignDir = 0,
        SignBuh = 1,
        SignStamp = 2,
        SignEmployee = 3,
        SignAnybody = 4,
        SignRegistrator = 5,
        SignAnybodyNotStamp = 6,
        SignFiz = 7,		//Заявка/Трудовой договора - подписывает только ФИЗЛИЦО
        SignResp = 8,		//Заявка - должна подписать только руководитель
        ResponseOnly = 10,	//не имеет подписей, не будет передаваться в ивк при отправке транспортабельного буфера.
        /// <summary>
        /// The PRRO states start at 21; 9 and 11 to 20 are unassigned.
        /// </summary>
        SignPRROStamp = 21,	//подписал только ПРРО
        SignPRROSenCashier = 22, //подписали ПРРО и старший кассир
        SignPRROCashier = 23, //подписали ПРРО и кассир
    }
}
