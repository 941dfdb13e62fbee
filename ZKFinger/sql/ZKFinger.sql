-- The ZKFinger database: terminals, fingers, customers' fingers and punches, with the procedures
-- that save them. Run by DBCreator's Operations.BuildDB; batches end at GO.
create table FingerPrintMC (ID int primary key, FP_IP nvarchar(50), FP_Port nvarchar(10), FP_No int, Com_PSWD int, FP_Note nvarchar(200))
GO
create table Fingers (UserID nvarchar(50), FP_INX int, Flag int, TmpData nvarchar(4000), TmpLength int)
GO
create table CustomerT (Customer_ID int primary key, FingerPrint nvarchar(4000))
GO
create table Attendance (ID int, EMP_NO nvarchar(50), ATT_Time datetime, Att_Type int, MC_ID nvarchar(50), USID int, VerifyMode int)
GO
create procedure PFingerPrintMC @ID int, @FP_IP nvarchar(50), @FP_Port nvarchar(10), @FP_No int, @Com_PSWD int, @FP_Note nvarchar(200)
as
delete from FingerPrintMC where ID = @ID;
insert into FingerPrintMC (ID, FP_IP, FP_Port, FP_No, Com_PSWD, FP_Note) values (@ID, @FP_IP, @FP_Port, @FP_No, @Com_PSWD, @FP_Note);
GO
create procedure PFingers @UserID nvarchar(50), @FP_INX int, @Flag int, @TmpData nvarchar(4000), @TmpLength int
as
delete from Fingers where UserID = @UserID and FP_INX = @FP_INX;
insert into Fingers (UserID, FP_INX, Flag, TmpData, TmpLength) values (@UserID, @FP_INX, @Flag, @TmpData, @TmpLength);
GO
create procedure PAttendace @ID int, @EMP_NO nvarchar(50), @ATT_Time datetime, @Att_Type int, @MC_ID nvarchar(50), @USID int, @VerifyMode int
as
insert into Attendance (ID, EMP_NO, ATT_Time, Att_Type, MC_ID, USID, VerifyMode) values (@ID, @EMP_NO, @ATT_Time, @Att_Type, @MC_ID, @USID, @VerifyMode);
GO
