-- Table of MySqlSequence: one row a sequence (seq_id, the constructor's sequenceName, default
-- 'global'), holding the end of the block of values reserved so far (seq_reserved).
CREATE TABLE IF NOT EXISTS t_sequence (
    seq_id VARCHAR(64) NOT NULL PRIMARY KEY,
    seq_reserved BIGINT NOT NULL
) ENGINE=InnoDB;
