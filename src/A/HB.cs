namespace A {
    using System;
    using System.Collections;
    using System.Data.SQLite;
    using System.Security.AccessControl;
    using System.Security.Principal;
    public class HB {
        public const long dr = -1L;
        public const long ds = -2L;
        public const long dt = -3L;
        public const long D = -4L;
        public const long E = -5L;
        public const long F = -6L;
        private string connectionString;
        private readonly object syncRoot = new object();
        public enum DB {
            A,
            B,
            C,
            D
        }
        public class EB {
            public long dw = 9223372036854775807L;
            public long B = -9223372036854775808L;
            public long C = -9223372036854775808L;
            public string dx = "";
            public long D;
            public long E = 1L;
            public long F;
            public long G = 100L;
            public EB() {
            }
            
            public HB.EB A()
            {
                HB.EB copy;
                copy = new HB.EB();
                copy.dw = this.dw;
                copy.B = this.B;
                copy.C = this.C;
                copy.dx = this.dx;
                copy.D = this.D;
                copy.E = this.E;
                copy.F = this.F;
                copy.G = this.G;
                return  copy;
            }
        }
        
        public class FB {
            public string A = "";
            public string B = "";
            public long dy = -1;
            public string C = "";
            public string D = "";
            public string E = "";
            public string F = "";
            public string G = "";
            public DateTime dz = DateTime.MaxValue;
            public FB() {
            }
        }
        
        public class GB {
            public CB.X A;
            public CB.X B;
            public GB() {
            }
        }
        public HB(string databaseFile, OC logger, bool createDatabase) {
            string relatedFile = QF.A(databaseFile, GE.A(25081));
            if (!createDatabase) {
                this.connectionString = QG.A(GE.A(2145), databaseFile, GE.A(2211));
            }
            else {
                this.connectionString = QG.A(GE.A(2145), databaseFile, GE.A(2170));
                bool isNewFile = !LG.A(databaseFile);
                this.CreateTables();
                if (isNewFile) {
                    try {
                        FileSecurity databaseSecurity = ZG.A(databaseFile);
                        YG.A(databaseSecurity, new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
                        XG.A(databaseFile, databaseSecurity);
                    }
                    catch (Exception ex) {
                        logger.A(WG.A(), OC.C, VG.A(ex), SE.A(ex));
                    }
                }
                try {
                    FileSecurity relatedSecurity = ZG.A(relatedFile);
                    YG.A(relatedSecurity, new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.BuiltinUsersSid, null), FileSystemRights.Modify, AccessControlType.Allow));
                    XG.A(relatedFile, relatedSecurity);
                }
                catch (Exception ex) {
                    logger.A(WG.A(), OC.C, VG.A(ex), SE.A(ex));
                }
                try {
                    this.B();
                }
                catch (Exception ex) {
                    logger.A(WG.A(), OC.C, VG.A(ex), SE.A(ex));
                }
            }
            
            return ;
        }
        
        public ArrayList A(long page, string recipientFilter, string senderFilter, HB.DB statusFilter, ref HB.EB pageInfo) {
            ArrayList result = null;
            string whereClause = "";
            string statusCondition = "";
            long offset = 0L;
            bool reload = true;
            ON.A(this.syncRoot);
            try {
                try {
                    using (SQLiteConnection connection = MH.A(this.connectionString)) {
                        this.OpenConnection(connection);
                        using (SQLiteTransaction transaction = UH.A(connection)) {
                            using (SQLiteCommand command = LH.A(connection)) {
                                try {
                                    JH.A(command, GE.A(926));
                                    HH.A(IH.A(command), GE.A(1056), GE.A(48274));
                                    using (SQLiteDataReader settingReader = GH.A(command)) {
                                        if (ZH.A(settingReader)) {
                                            if (RE.A((string)AI.A(settingReader, GE.A(8423)), pageInfo.dx)) {
                                                if (page == -5L) {
                                                    reload = false;
                                                }
                                            }
                                            else {
                                                pageInfo.dx = (string)AI.A(settingReader, GE.A(8423));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex) {
                                    OC.NC error = new OC.NC();
                                    error.A = WG.A();
                                    error.jx = OC.C;
                                    error.B = VG.A(ex);
                                    error.C = SE.A(ex);
                                    result = OH.A();
                                    NH.A(result, error);
                                }
                                if (reload) {
                                    result = OH.A();
                                    if (statusFilter != HB.DB.A) {
                                        switch (statusFilter) {
                                            case HB.DB.B:
                                                statusCondition = GE.A(48313);
                                                break;
                                            case HB.DB.C:
                                                statusCondition = GE.A(48348);
                                                break;
                                            default:
                                                statusCondition = GE.A(48417);
                                                break;
                                        }
                                    }
                                    SH.A(IH.A(command));
                                    if (RE.A(recipientFilter, "") && RE.A(senderFilter, "")) {
                                        JH.A(command, GE.A(48450));
                                        if (QE.A(statusCondition, "")) {
                                            JH.A(command, QG.A(PN.A(command), GE.A(8815), statusCondition));
                                        }
                                    }
                                    else if (QE.A(recipientFilter, "") && QE.A(senderFilter, "")) {
                                        JH.A(command, QF.A(GE.A(48450), GE.A(10295)));
                                        if (QE.A(statusCondition, "")) {
                                            JH.A(command, QG.A(PN.A(command), GE.A(48630), statusCondition));
                                        }
                                        HH.A(IH.A(command), GE.A(8966), recipientFilter);
                                        HH.A(IH.A(command), GE.A(9139), senderFilter);
                                    }
                                    else if (QE.A(recipientFilter, "")) {
                                        JH.A(command, GE.A(48513));
                                        if (QE.A(statusCondition, "")) {
                                            JH.A(command, QG.A(PN.A(command), GE.A(48630), statusCondition));
                                        }
                                        HH.A(IH.A(command), GE.A(8966), recipientFilter);
                                    }
                                    else if (QE.A(senderFilter, "")) {
                                        JH.A(command, GE.A(48641));
                                        if (QE.A(statusCondition, "")) {
                                            JH.A(command, QG.A(PN.A(command), GE.A(48630), statusCondition));
                                        }
                                        HH.A(IH.A(command), GE.A(9139), senderFilter);
                                    }
                                    pageInfo.D = (long)NN.A(command);
                                    SH.A(IH.A(command));
                                    if (pageInfo.G < 10L) {
                                        pageInfo.G = 10L;
                                    }
                                    if (pageInfo.G > 1000L) {
                                        pageInfo.G = 1000L;
                                    }
                                    pageInfo.F = pageInfo.D / pageInfo.G;
                                    if (pageInfo.D % pageInfo.G > 0L) {
                                        pageInfo.F++;
                                    }
                                    if (QE.A(recipientFilter, "") && QE.A(senderFilter, "")) {
                                        whereClause = GE.A(10295);
                                    }
                                    else if (QE.A(recipientFilter, "")) {
                                        whereClause = GE.A(10408);
                                    }
                                    else if (QE.A(senderFilter, "")) {
                                        whereClause = GE.A(10463);
                                    }
                                    if (statusFilter != HB.DB.A) {
                                        if (RE.A(whereClause, "")) {
                                            whereClause = QF.A(whereClause, GE.A(8815));
                                        }
                                        else {
                                            whereClause = QF.A(whereClause, GE.A(48630));
                                        }
                                        switch (statusFilter) {
                                            case HB.DB.B:
                                                whereClause = QF.A(whereClause, GE.A(48313));
                                                break;
                                            case HB.DB.C:
                                                whereClause = QF.A(whereClause, GE.A(48348));
                                                break;
                                            default:
                                                whereClause = QF.A(whereClause, GE.A(48417));
                                                break;
                                        }
                                    }
                                    if (page != -5L && page != -6L) {
                                        pageInfo.E = page;
                                    }
                                    if (pageInfo.E > pageInfo.F) {
                                        pageInfo.E = pageInfo.F;
                                    }
                                    if (pageInfo.E < 1L) {
                                        pageInfo.E = 1L;
                                    }
                                    offset = (pageInfo.E - 1L) * pageInfo.G;
                                    JH.A(command, QG.A(GE.A(48766), whereClause, GE.A(48813)));
                                    HH.A(IH.A(command), GE.A(8966), recipientFilter);
                                    HH.A(IH.A(command), GE.A(9139), senderFilter);
                                    HH.A(IH.A(command), GE.A(9385), pageInfo.G);
                                    HH.A(IH.A(command), GE.A(9402), offset);
                                    using (SQLiteDataReader messageReader = GH.A(command)) {
                                        if (MN.A(messageReader)) {
                                            if (page != -5L) {
                                                pageInfo.dw = long.MaxValue;
                                            }
                                            pageInfo.B = long.MinValue;
                                            while (ZH.A(messageReader)) {
                                                CB.X message = this.ReadMessage(messageReader);
                                                if (message.cp > pageInfo.C) {
                                                    pageInfo.C = message.cp;
                                                }
                                                if (message.co > pageInfo.B) {
                                                    pageInfo.B = message.co;
                                                }
                                                if (message.co < pageInfo.dw) {
                                                    pageInfo.dw = message.co;
                                                }
                                                if (page == -4L) {
                                                    LN.A(result, 0, message);
                                                }
                                                else {
                                                    NH.A(result, message);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                            PH.A(transaction);
                        }
                    }
                }
                catch (Exception ex) {
                    OC.NC error = new OC.NC();
                    error.A = WG.A();
                    error.jx = OC.C;
                    error.B = VG.A(ex);
                    error.C = SE.A(ex);
                    result = OH.A();
                    NH.A(result, error);
                }
                if (pageInfo.F < 1L) {
                    pageInfo.F = 1L;
                }
            }
            finally {
                KN.A(this.syncRoot);
            }
            
            return  result;
        }
        
        public void A(ArrayList messages) {
            using (SQLiteConnection connection = MH.A(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = UH.A(connection)) {
                    using (SQLiteCommand command = LH.A(connection)) {
                        int index = 0;
                        while (index < GN.A(messages)) {
                            CB.X message = (CB.X)CO.A(messages, index);
                            message.J = "";
                            if (GN.A(message.ci) > 0) {
                                foreach (CB.W address in message.ci) {
                                    if (QE.A(message.J, "")) {
                                        message.J = QF.A(message.J, GE.A(25073));
                                    }
                                    message.J = QF.A(message.J, address.A);
                                }
                            }
                            if (GN.A(message.cj) > 0) {
                                message.J = QF.A(message.J, GE.A(48926));
                                foreach (CB.W address in message.cj) {
                                    if (QE.A(message.J, "")) {
                                        if (!IG.A(message.J, GE.A(48926))) {
                                            message.J = QF.A(message.J, GE.A(25073));
                                        }
                                    }
                                    message.J = QF.A(message.J, address.A);
                                }
                            }
                            JH.A(command, GE.A(48929));
                            DateTime insertTime = WG.A();
                            long insertTicks = RH.A(ref insertTime);
                            HH.A(IH.A(command), GE.A(1295), BI.A(ref insertTicks));
                            HH.A(IH.A(command), GE.A(13646), message.cg);
                            HH.A(IH.A(command), GE.A(13671), message.B);
                            HH.A(IH.A(command), GE.A(13692), message.C);
                            HH.A(IH.A(command), GE.A(13717), message.D);
                            HH.A(IH.A(command), GE.A(13742), message.ch);
                            HH.A(IH.A(command), GE.A(13769), message.F);
                            HH.A(IH.A(command), GE.A(13784), message.G);
                            HH.A(IH.A(command), GE.A(8966), message.J);
                            HH.A(IH.A(command), GE.A(13803), message.K);
                            HH.A(IH.A(command), GE.A(9139), message.M);
                            HH.A(IH.A(command), GE.A(26973), message.N);
                            HH.A(IH.A(command), GE.A(13828), message.E);
                            HH.A(IH.A(command), GE.A(13851), message.ck);
                            HH.A(IH.A(command), GE.A(13870), message.O);
                            HH.A(IH.A(command), GE.A(13941), message.cm);
                            HH.A(IH.A(command), GE.A(13964), message.P);
                            HH.A(IH.A(command), GE.A(13987), message.S);
                            HH.A(IH.A(command), GE.A(14012), message.Q);
                            HH.A(IH.A(command), GE.A(14033), message.R);
                            HH.A(IH.A(command), GE.A(13891), message.V);
                            HH.A(IH.A(command), GE.A(27119), message.cr);
                            long messageTicks = RH.A(ref message.ct);
                            HH.A(IH.A(command), GE.A(27138), BI.A(ref messageTicks));
                            QH.A(command);
                            index++;
                        }
                        JH.A(command, GE.A(14516));
                        HH.A(IH.A(command), GE.A(1056), GE.A(48274));
                        DateTime updateTime = WG.A();
                        long updateTicks = RH.A(ref updateTime);
                        HH.A(IH.A(command), GE.A(1318), BI.A(ref updateTicks));
                        QH.A(command);
                    }
                    PH.A(transaction);
                }
            }
            
            return ;
        }
        
        CB.X ReadMessage(SQLiteDataReader reader) {
            CB.X message;
            message = new CB.X();
            message.co = (long)AI.A(reader, GE.A(7306));
            message.cg = (string)AI.A(reader, GE.A(15633));
            message.B = (string)AI.A(reader, GE.A(15656));
            message.C = (string)AI.A(reader, GE.A(15675));
            message.E = (string)AI.A(reader, GE.A(15698));
            message.M = (string)AI.A(reader, GE.A(15719));
            message.N = (string)AI.A(reader, GE.A(33400));
            message.J = (string)AI.A(reader, GE.A(15742));
            message.K = (string)AI.A(reader, GE.A(15761));
            message.ck = (DateTime)AI.A(reader, GE.A(15784));
            if (!DO.A(reader, EO.A(reader, GE.A(15801)))) {
                message.cl = (DateTime)AI.A(reader, GE.A(15801));
            }
            else {
                message.cl = DateTime.MaxValue;
            }
            message.O = (string)AI.A(reader, GE.A(15824));
            message.D = (string)AI.A(reader, GE.A(15889));
            message.F = (string)AI.A(reader, GE.A(15937));
            message.G = (string)AI.A(reader, GE.A(15950));
            message.cm = (long)AI.A(reader, GE.A(15967));
            message.P = (string)AI.A(reader, GE.A(15988));
            message.S = (string)AI.A(reader, GE.A(16009));
            message.Q = (string)AI.A(reader, GE.A(16032));
            message.R = (string)AI.A(reader, GE.A(16051));
            message.cp = (long)AI.A(reader, GE.A(16070));
            message.T = (string)AI.A(reader, GE.A(15843));
            message.cr = (long)AI.A(reader, GE.A(50125));
            message.ct = new DateTime((long)AI.A(reader, GE.A(30708)));
            return  message;
        }
        
        public void A(string criteria) {
            SQLiteConnection connection;
            SQLiteCommand command;
            using (connection = MH.A(this.connectionString)) {
                this.OpenConnection(connection);
                using (command = LH.A(connection)) {
                    JH.A(command, QG.A(GE.A(50142), criteria, GE.A(12155)));
                    QH.A(command);
                }
            }
            
            return ;
        }
        
        public void B(ArrayList messageIds) {
            using (SQLiteConnection connection = MH.A(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = UH.A(connection)) {
                    using (SQLiteCommand command = LH.A(connection)) {
                        JH.A(command, GE.A(50213));
                        foreach (string messageId in messageIds) {
                            HH.A(IH.A(command), GE.A(13891), messageId);
                            QH.A(command);
                        }
                        JH.A(command, GE.A(14516));
                        HH.A(IH.A(command), GE.A(1056), GE.A(48274));
                        DateTime updateTime = WG.A();
                        long updateTicks = RH.A(ref updateTime);
                        HH.A(IH.A(command), GE.A(1318), BI.A(ref updateTicks));
                        QH.A(command);
                    }
                    PH.A(transaction);
                }
            }
            
            return ;
        }
        
        public void A() {
            SQLiteConnection connection;
            SQLiteCommand command;
            using (connection = MH.A(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = UH.A(connection)) {
                    using (command = LH.A(connection)) {
                        JH.A(command, GE.A(50318));
                        QH.A(command);
                        JH.A(command, GE.A(14516));
                        HH.A(IH.A(command), GE.A(1056), GE.A(48274));
                        DateTime updateTime = WG.A();
                        long updateTicks = RH.A(ref updateTime);
                        HH.A(IH.A(command), GE.A(1318), BI.A(ref updateTicks));
                        QH.A(command);
                    }
                    PH.A(transaction);
                }
            }
            
            using (connection = MH.A(this.connectionString)) {
                this.OpenConnection(connection);
                using (command = LH.A(connection)) {
                    JH.A(command, GE.A(1972));
                    QH.A(command);
                }
            }
            
            return ;
        }
        
        public void B() {
            SQLiteConnection connection;
            using (connection = MH.A(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteCommand command = LH.A(connection)) {
                    JH.A(command, GE.A(1972));
                    QH.A(command);
                }
            }
            
            return ;
        }
        
        void OpenConnection(SQLiteConnection connection) {
            KH.A(connection);
            using (SQLiteCommand command = LH.A(connection)) {
                JH.A(command, GE.A(19200));
                QH.A(command);
            }
            
            return ;
        }
        
        void CreateTables() {
            string settingValue = "";
            using (SQLiteConnection connection = MH.A(this.connectionString)) {
                this.OpenConnection(connection);
                using (SQLiteTransaction transaction = UH.A(connection)) {
                    using (SQLiteCommand command = LH.A(connection)) {
                        JH.A(command, GE.A(50361));
                        QH.A(command);
                        JH.A(command, GE.A(51369));
                        QH.A(command);
                        JH.A(command, GE.A(51549));
                        QH.A(command);
                        JH.A(command, GE.A(23550));
                        QH.A(command);
                        JH.A(command, GE.A(23716));
                        HH.A(IH.A(command), GE.A(23833), GE.A(1985));
                        using (SQLiteDataReader reader = GH.A(command)) {
                            if (ZH.A(reader)) {
                                settingValue = (string)AI.A(reader, GE.A(8423));
                            }
                        }
                        if (RE.A(settingValue, "")) {
                            JH.A(command, GE.A(23842));
                            SH.A(IH.A(command));
                            HH.A(IH.A(command), GE.A(23833), GE.A(1985));
                            DateTime createdTime = WG.A();
                            long createdTicks = RH.A(ref createdTime);
                            HH.A(IH.A(command), GE.A(23986), BI.A(ref createdTicks));
                            QH.A(command);
                        }
                    }
                    PH.A(transaction);
                }
            }
            
            return ;
        }
    }
}
