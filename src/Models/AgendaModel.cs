/*
 * One conference day with the sessions whose date matches it; the list is empty when none match.
 */
using System;
using System.Collections.Generic;
using GalraNo.core.Domain.UGM;

namespace API.GalraNo.com.Models
{
   
    public class AgendaModel
    {
        public DateTime DayDate { get; set; }
        public List<Session> Sessions { get; set; }
    }
 
}
